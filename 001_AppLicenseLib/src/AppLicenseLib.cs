/*
 * Declares the contract every license manager exposes: verifying the license against a dialog
 * owner, reporting the license state and filling a data viewer. Also declares the event arguments
 * passed after an install or a deferred verification completes. The license type enum keeps alias
 * names that map onto the same numeric values.
 */
using System;
using Desaware.MachineLicense20;
using System.Windows.Forms;
using AppLicenseLib.Manager;

namespace AppLicenseLib
{
	public interface ILicenseManager : IDisposable
	{
		event EventHandler<PostInstallOrVerifyArgs> PostInstallOrVerify;

		ClientLicense ClientLicense { get; }

		DialogResult DoVerify(IWin32Window owner, LicenseDoVerifyCallBack callBack);

        ApplicationLicenseType LicenseType { get; }

        void FillDataViewer(ILicenseDataViewer viewer);

		DialogResult DoVerify(IWin32Window owner);
	}

	public enum ApplicationLicenseType
	{
		Licensed=0,
		Demo,
		DeferredLicense,
		DeferredDemo,
		NotLicensed, 
		LicenseDisabled,
		NoLicenseServer,
		ServerError,
		// names of the desktop program
		Registered = Licensed,
		/// <summary>
		/// Evaluation and EvalLicense both alias Demo, so a switch over this enum cannot list them
		/// as separate cases.
		/// </summary>
		Evaluation = Demo,
		EvalLicense = Demo,
		NoLicense = NotLicensed
	}

	public class PostInstallOrVerifyArgs : EventArgs
	{
		private readonly InstallErrorResults installResults;
		private readonly bool deferredInstall;
		private readonly bool licenseDeletedOnInstall;
		private bool installOk = true;
		public bool InstallOk
		{
			get { return installOk; }
			set { installOk = value; }
		}


		public PostInstallOrVerifyArgs(bool deferredInstall, InstallErrorResults installResults)
		{
			// A results code above 99 on a non-deferred install marks the license as deleted; e.g.
			// 100 with deferredInstall false gives true, but 100 with true gives false.
			licenseDeletedOnInstall = ((int)installResults > 99) && !deferredInstall;
			this.installResults = installResults;
			this.deferredInstall = deferredInstall;
		}

		public InstallErrorResults InstallResults
		{
			get { return installResults; }
		}

		public bool DeferredInstall
		{
			get { return deferredInstall; }
		}

		public bool LicenseDeletedOnInstall
		{
			get { return licenseDeletedOnInstall; }
		}
	}
}

namespace AppLicenseLib.Manager
{
	/// <summary>
	/// DoVerify callback
	/// </summary>
    public delegate void LicenseDoVerifyCallBack();
}
