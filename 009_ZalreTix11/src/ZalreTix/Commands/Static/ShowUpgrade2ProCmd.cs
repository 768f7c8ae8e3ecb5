using ZalreTix.Client.Commands;

namespace ZalreTix.Commands.Static
{
    /// <summary>
    /// Displays a dialog box to upgrade from the free version to the PRO version.
    /// </summary>
    internal class ShowUpgrade2ProCmd : ISECommand
    {
        public void Execute(object param)
        {
            // Leaves the upgrade dialog entirely to SESrv.
            SESrv.Instance.Upgrade2Pro();
        }
    }
}
