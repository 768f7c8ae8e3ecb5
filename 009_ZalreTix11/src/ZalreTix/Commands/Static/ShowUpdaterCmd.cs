using ZalreTix.Client.Commands;

namespace ZalreTix.Commands.Static
{
    /// <summary>
    ///Command to launch the application update.
    /// </summary>
    internal class ShowUpdaterCmd : ISECommand
    {
        public void Execute(object param)
        {
            // The update logic lives in SESrv.
            SESrv.Instance.LaunchUpdate();
        }
    }
}
