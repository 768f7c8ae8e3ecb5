using ZalreTix.Remote.Plugin;

namespace Com.EltaNex.Common.Configuration
{
    /// <summary>
    /// This Class sends the state (issue) of the configuration form manager 
    /// </summary>
    public class StateChangedArgs
    {
        private Exit issue;
        /// <summary>
        /// Constructor: give the Exit state of the form
        /// </summary>
        /// <param name="i"></param>
        public StateChangedArgs(Exit i)
        {
            // The value is immutable after construction.
            issue = i;
        }

        /// <summary>
        /// Get the state of the form
        /// </summary>
        public Exit Issue
        {
            get
            {
                return issue;
            }
        }
    }
}
