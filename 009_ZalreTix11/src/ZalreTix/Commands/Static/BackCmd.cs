using ZalreTix.Client.Commands;
using ZalreTix.Explorer.ViewLoader;

namespace ZalreTix.Commands.Static
{
    ///<summary>Command to load the back page in SEViwerPane.</summary>
    internal class BackCmd : ISECommand
    {

        /// <summary>
        /// Goes back one entry in the view history kept by Loader.
        /// </summary>
        public void Execute(object param)
        {
            Loader.MoveToPreviousView();
        }
    }
}
