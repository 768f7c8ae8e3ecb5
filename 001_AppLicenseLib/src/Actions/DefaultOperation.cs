/*
 * Post-install action whose install and verification hooks do nothing, leaving the manager's
 * PostInstallOrVerify event as the only reaction.
 */
using Desaware.MachineLicense20;

namespace AppLicenseLib.Actions
{
	internal class DefaultOperation : PostInstallVerifyAction
	{
		public DefaultOperation(ClientLicense clientLicense) : base(clientLicense)
		{
		}

		#region Overrides
		public override void DoAfterInstall(PostInstallOrVerifyArgs args)
		{
		}

		public override void DoAfterVerification(PostInstallOrVerifyArgs args)
		{
		}
		#endregion
	}
}
