/*
 * Declares a collection type holding PMMessage items on the shared collection base.
 */
using System;


namespace ZalreTix.Client.PM
{
    public class PMMessagesCollection : PMCollection<PMMessage>
    {
        protected override void LoadItems()
        {
            throw new NotImplementedException();
        }
    }
}
