using Desaware.MachineLicense20;
using AppLicenseLib.Actions;

namespace AppLicenseLib
{
	public enum InstallVerifyActionType
	{
		NoOperation = 0,
	}

	/// <summary>
	/// These hooks run after an immediate install or after a deferred install completes.
	/// </summary>
	public interface IPostInstallVerifyAction
	{
		void DoAfterInstall(PostInstallOrVerifyArgs args);
		void DoAfterVerification(PostInstallOrVerifyArgs args);
	}

	public abstract class PostInstallVerifyAction : IPostInstallVerifyAction
	{
		private readonly ClientLicense clientLicense;

		public abstract void DoAfterInstall(PostInstallOrVerifyArgs args);

		public abstract void DoAfterVerification(PostInstallOrVerifyArgs args);

		public ClientLicense ClientLicense
		{
			get { return clientLicense; }
		}

		protected PostInstallVerifyAction(ClientLicense clientLicense)
		{
			this.clientLicense = clientLicense;
		}

		/// <summary>
		/// Any type the switch does not handle returns null. ZalreTixLicenseManager treats a null
		/// action as "no action" and only raises its event.
		/// </summary>
		public static IPostInstallVerifyAction Get(InstallVerifyActionType actionType, ClientLicense clientLicense)
		{
			IPostInstallVerifyAction act = null;
			switch (actionType)
			{
				case InstallVerifyActionType.NoOperation:
					act = new DefaultOperation(clientLicense);
					break;
			}
			return act;
		}
	}
}
