/*
 * Abstract base for license managers: subclasses supply the license, verification and viewer
 * logic. This class provides a factory that picks the no-op or the full manager, raises the
 * completion event, and on disposal disposes the ClientLicense the subclass exposes. DoVerify
 * without a callback forwards to the overload with null.
 */
using Com.EltaNex.Common.ToolBox;
using System;
using Desaware.MachineLicense20;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Security.Principal;
using AppLicenseLib.Manager;

namespace AppLicenseLib
{
	public abstract class BaseLicenseManager : ILicenseManager
	{
		/// <summary>
		/// Occurs when installation deferred finished
		/// </summary>
		[System.ComponentModel.Category("Action"), System.ComponentModel.Description("Occurs when the install/verify has finished")]
		public event EventHandler<PostInstallOrVerifyArgs> PostInstallOrVerify;

		#region Public Properties
		public abstract ClientLicense ClientLicense { get; }

		public abstract DialogResult DoVerify(IWin32Window owner, LicenseDoVerifyCallBack callBack);

		public abstract ApplicationLicenseType LicenseType { get; }

		public abstract void FillDataViewer(ILicenseDataViewer viewer);
		#endregion

		#region Public Methods

		/// <summary>
		/// With empty true the collector is ignored and may be null; otherwise its retry count is
		/// set to 3 before it is handed to the full manager, which receives no post-install action.
		/// </summary>
		public static ILicenseManager CreateLicenseManager(bool empty, ICodeEntryInputCollector cec, ClientLicense clientLicense)
		{
			ILicenseManager ret;
			if (empty) ret = new EmptyLicenseManager(clientLicense);
			else
			{
				cec.RetryCount = 3;
				ret = new ZalreTixLicenseManager(clientLicense, cec, null);
			}
			return ret;
		}

        /// <summary>
        /// Create an empty LicenseManager
        /// </summary>
        /// <returns>Empty license manager</returns>
        public ILicenseManager CreateEmptyLicenseManager()
        {
            return new EmptyLicenseManager();
        }
		#endregion

		#region Protected Methods
		protected void OnPostInstallOrVerify(PostInstallOrVerifyArgs args)
		{
			// Raises PostInstallOrVerify with this manager as sender, and is skipped when no
			// handler is attached.
			if(PostInstallOrVerify != null) PostInstallOrVerify(this, args);
		}

		#endregion

		#region IDisposable Members
		private bool disposed = false;

		~BaseLicenseManager()
		{
			Dispose(false);
		}

		public virtual DialogResult DoVerify(IWin32Window owner)
		{
			return DoVerify(owner, null);
		}

		/// <summary>
		/// Releases the resources held by the license manager
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Runs at most once; from the finalizer (false) the ClientLicense is left alone and only
		/// the flag is set.
		/// </summary>
		protected void Dispose(bool disposeManagedResources)
		{
			if(!disposed)
			{
				if(disposeManagedResources)
				{
					if(ClientLicense != null) ClientLicense.Dispose();
				}

				disposed = true;
			}
		}

		protected bool Disposed
		{
			get { return disposed; }
		}
		#endregion
	}
}
