/*
 * Checks the license through LicenseService.Verify and tells the user the outcome. Any status
 * ordered after GracePeriod in XValidationStatus shows a registration error and quits the
 * application via QuitApplicationCmd. Otherwise a deferred license shows the no-server message
 * filled in with the days remaining, and every other case shows the no-error message.
 */
using ZalreTix.Client.Commands;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Commands.Static
{
    ///<summary>Command to verify the license activation.</summary>
    public class ActivateZalreTixCmd : ISECommand
    {
        public void Execute(object param)
        {
            var status = SESrv.Instance.LicenseService.Verify();

            if (status > XValidationStatus.GracePeriod)
            {
                SESrv.Instance.Prompt.ShowError("License.must_register_application");
                Close();
                return;
            }

            if (SESrv.Instance.LicenseService.IsDeferred)
            {
                string msg = Com.EltaNex.Common.Localization.LocalizedString.Get("License.NoLicenseServer", SESrv.Instance.TimeBombManager.DaysRemaining);
                SESrv.Instance.Prompt.ShowInfo(msg);
            }
            else
            {
                string msg = Com.EltaNex.Common.Localization.LocalizedString.Get("License.NoError");
                SESrv.Instance.Prompt.ShowInfo(msg);
            }
        }

        /// <summary>
        /// Quits by running a new QuitApplicationCmd; that command ignores the true passed to it.
        /// </summary>
        private static void Close()
        {
            QuitApplicationCmd cmdExit = new QuitApplicationCmd();
            cmdExit.Execute(true);
        }
    }
}
