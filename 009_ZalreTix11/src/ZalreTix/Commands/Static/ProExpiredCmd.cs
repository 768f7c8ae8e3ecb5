/*
 * Handles an expired evaluation. When the time bomb has started and expired, it shows a dialog
 * that offers license activation or closing. A dialog result of 1 quits the application. Any other
 * result verifies the license again, quitting on a failed or deferred status and setting Validated
 * only when the license verifies with no deferral. Validated stays false on every early return, so
 * a caller can read it after Execute to learn whether the application may go on.
 */
using System.Windows.Forms;
using ZalreTix.Client.Commands;
using ZalreTix.Client.Windows;
using ZalreTix.Remote.Dto;
using Com.EltaNex.Common.Localization;

namespace ZalreTix.Commands.Static
{
    /// <summary>
    /// Indicates that the evaluation period has expired.
    /// Commands a dialog box asking the user to buy the product or obtain more time.
    /// Quits if evaluation period expired.
    /// </summary>
    public class ProExpiredCmd : ISECommand
    {
        public bool Validated
        {
            get { return validated; }
        }

        public void Execute(object param)
        {
            // If a service is missing, or the time bomb has not started or not expired, the
            // command ends quietly with no prompt.
            if (SESrv.Instance.TimeBombManager == null || SESrv.Instance.LicenseService == null) return;

            if (!SESrv.Instance.TimeBombManager.Started) return;
            if (!SESrv.Instance.TimeBombManager.HasExpired) return;

            var box = SESrv.Instance.Prompt.CreateInfoBox(LocalizedString.Get("Message.Pro.Expired"),
                                                          LocalizedString.Get("Title.SEPane"),
                                                          MessageBoxIcon.Information,
                                                          new[] { UIButton.ActivateLicense, UIButton.ButtonClose });
            int result = box.ShowDialog(null);
            if (result == 1)
            {
                Close();
                return;
            }

            // Vérification de l'état actuel de la licence
            XValidationStatus status = SESrv.Instance.LicenseService.Verify();

            // Statuses ordered after GracePeriod in the enum count as failures; GracePeriod itself
            // passes.
            if (status > XValidationStatus.GracePeriod)
            {
                SESrv.Instance.Prompt.ShowError("License.must_register_application");
                Close();
            }
            else if (SESrv.Instance.LicenseService.IsDeferred)
            {
                SESrv.Instance.Prompt.ShowError("License.ActivateClose");
                Close();
            }
            else
            {
                SESrv.Instance.Prompt.ShowInfo("License.NoError");
                validated = true;
            }
        }

        private static void Close()
        {
            QuitApplicationCmd cmd = new QuitApplicationCmd();
            cmd.Execute(true);
        }

        private bool validated = false;
    }
}
