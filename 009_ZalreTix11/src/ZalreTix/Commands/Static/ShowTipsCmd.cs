using System.Windows.Forms;
using ZalreTix.Client.Commands;
using ZalreTix.Forms;

namespace ZalreTix.Commands.Static
{
    /// <summary>
    ///Command to show the tips of the day with min delay.
    /// </summary>
    internal class ShowTipsCmd : ISECommand
    {
        #region Fields (1) 

        readonly Form parentForm;

        #endregion Fields

        #region Constructors (1) 

        public ShowTipsCmd(SESrv sesrv)
        {
            // The parent is captured when the command is built, so later changes to ZalreTixForm
            // are not seen.
            parentForm = sesrv.ZalreTixForm;
        }

        #endregion Constructors

        #region Methods (1) 

        // Public Methods (1) 

        public void Execute(object param)
        {
            TipsForm.ASyncShowTips(parentForm);
        }

        #endregion Methods
    }
}
