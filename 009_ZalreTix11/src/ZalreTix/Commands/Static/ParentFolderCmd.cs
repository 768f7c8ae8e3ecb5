using ZalreTix.Client.Commands;

namespace ZalreTix.Commands.Static
{
    ///<summary>Command to load the parent page in SEViwerPane.</summary>
    internal class ParentFolderCmd : ISECommand
    {
        public void Execute(object param)
        {
            // This command holds no view state; it only raises the router event, and whichever
            // view subscribes handles the move up.
            CommandEventRouter.OnBackToParentFolder(this);
        }
    }
}
