/*
 * Event data for DataCollected, carrying the collected item list; its handler sizes the progress
 * range from the list's count.
 */
using System.Collections;

namespace ZalreTix.Client.PM.BackGround
{
    public class PMDataCollectedEventArgs : System.EventArgs
    {
        private readonly IList items;

        public PMDataCollectedEventArgs(IList items)
        {
            this.items = items;
        }

        public IList Items
        {
            get { return items; }
        }
    }
}
