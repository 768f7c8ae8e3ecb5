/*
 * Starts the upgrade to the pro edition through TimeBombManager.
 */
namespace ZalreTix1_1.UI.Command
{
	internal class UpgradeToProCmd : SEUICommand
	{
		public override void Execute()
		{
			TimeBombManager.UpgradePro();
		}
	}
}
