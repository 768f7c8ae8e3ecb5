/*
 * Starts an update through the SESrv instance.
 */
using ZalreTix1_1.ServerForms;

namespace ZalreTix1_1.UI.Command
{
	internal class UpdateCmd : SEUICommand
	{
		public override void Execute()
		{
			SESrv.Instance.LaunchUpdate();
		}
	}
}
