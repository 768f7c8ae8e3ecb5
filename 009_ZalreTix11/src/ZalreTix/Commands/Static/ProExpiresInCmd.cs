/*
 * Warns that the evaluation is about to expire, at most once for each new lower day count during
 * the process. Once the time bomb has started it saves the last date. If the version expires
 * within ExpirationsDays, it compares the days left with a static threshold and shows an
 * activate-or-continue dialog through the PromptFactory passed as the parameter. A dialog result
 * of 0 runs ActivateZalreTixCmd.
 */
using ZalreTix.Client.Commands;
using Com.EltaNex.Common.Localization;

namespace ZalreTix.Commands.Static
{
    /// <summary>
    /// Indicates that the evaluation period is about to expire.
    /// Shows a dialog box asking the user to buy the product or obtain more time.
    /// </summary>
    internal class ProExpiresInCmd : ISECommand
    {
        public void Execute(object param)
        {
            if (SESrv.Instance.TimeBombManager == null || SESrv.Instance.LicenseService == null) return;

            if (!SESrv.Instance.TimeBombManager.Started) return;

            SESrv.Instance.TimeBombManager.SaveLastDate();

            if (SESrv.Instance.TimeBombManager.IsVersionExpiresIn(SESrv.Instance.TimeBombManager.ExpirationsDays))
            {
                int daysLeft = SESrv.Instance.TimeBombManager.DaysRemaining;

                // Example: the threshold starts at 1000, so 5 days left gives a warning and stores
                // 5. A later call at 5 stays silent, and a call at 4 warns again.
                if (m_warnForNDayExpiration > daysLeft)
                {
                    m_warnForNDayExpiration = daysLeft;

                    PromptFactory prompt = param as PromptFactory;
                    if (prompt != null)
                    {
                        var box = prompt.CreateInfoBox(LocalizedString.Get("Message.Pro.ActivatesIn", daysLeft.ToString()),
                                                       LocalizedString.Get("Title.SEPane"),
                                                       System.Windows.Forms.MessageBoxIcon.Information,
                                                       new[] {UIButton.ActivateLicense, UIButton.ButtonConinue});

                        if (box.ShowDialog(null) == 0)
                        {
                            ActivateZalreTixCmd cmdActivateSE = new ActivateZalreTixCmd();
                            cmdActivateSE.Execute(null);
                        }
                    }
                }
            }
        }

        private static int m_warnForNDayExpiration = 1000;
    }
}
