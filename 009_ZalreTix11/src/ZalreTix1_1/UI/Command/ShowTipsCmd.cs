/*
 * Shows the tips window for the parent form; any exception is reported in an error box.
 */
using System;
using System.Windows.Forms;
using SEInterfaces.MsgBox;
using ZalreTix1_1.UI.TODO;

namespace ZalreTix1_1.UI.Command
{
	class ShowTipsCmd : SEUICommand
	{
		private readonly Form parentForm;
		public ShowTipsCmd(Form parentForm)
		{
			this.parentForm = parentForm;
		}

		public override void Execute()
		{
			try
			{
                TipsForm.ASyncShowTips(parentForm);
			}
			catch (Exception ex)
			{
				MessageBoxHelper.Get().ShowError(ex);
			}
		}
	}
}
