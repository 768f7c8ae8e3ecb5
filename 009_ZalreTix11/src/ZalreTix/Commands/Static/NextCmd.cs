using ZalreTix.Client.Commands;
using ZalreTix.Explorer.ViewLoader;

namespace ZalreTix.Commands.Static
{
    ///<summary>Command to load the next page in SEViwerPane.</summary>
    internal class NextCmd : ISECommand
    {
        public void Execute(object param)
        {
            // Moves forward one entry in the view history kept by Loader.
            Loader.MoveToNextView();
        }
    }
}
