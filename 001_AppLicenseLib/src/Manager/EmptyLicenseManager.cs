/*
 * No-op license manager: verification always reports OK, the license type is always
 * LicenseDisabled, and the data viewer gets a fixed license key plus blank NAME and COMPANY
 * entries. It can wrap a ClientLicense or none, and disposing it leaves that license undisposed.
 */
using System;
using Desaware.MachineLicense20;
using System.Windows.Forms;

namespace AppLicenseLib.Manager
{
	public class EmptyLicenseManager :  ILicenseManager
	{
	
        private readonly ClientLicense m_license;
        /// <summary>
        /// Static value handed to every viewer as the license key.
        /// </summary>
        private static readonly string FREE_LICENSE_GUID = String.Empty;

		/// <summary>
		/// Occurs when installation deferred finished
		/// </summary>
		[System.ComponentModel.Category("Action"), System.ComponentModel.Description("Occurs when the install/verify has finished")]
		public event EventHandler<PostInstallOrVerifyArgs> PostInstallOrVerify;

		public ClientLicense ClientLicense
		{
			get { return m_license;}
        }

        public EmptyLicenseManager()
        {
            m_license = null;
        }

        public EmptyLicenseManager(ClientLicense license)
        {
            m_license = license;
        }

        public void ShowAbout(IWin32Window owner)
		{
		}

        public DialogResult DoVerify(IWin32Window owner, LicenseDoVerifyCallBack callBack)
		{
			return DialogResult.OK;
		}

        public ApplicationLicenseType LicenseType
        {
            get { return ApplicationLicenseType.LicenseDisabled; }
        }

        #region ILicenseManager Members

        public void FillDataViewer(ILicenseDataViewer viewer)
        {
            // viewer must not be null; there is no argument check here, so a null viewer fails on
            // this call.
            viewer.SetLicenseKey(FREE_LICENSE_GUID);
            viewer.AddData("NAME", "");
            viewer.AddData("COMPANY", "");
        }

        #endregion
        #region ILicenseManager Members


        public DialogResult DoVerify(IWin32Window owner)
        {
            return DoVerify(owner, null);
        }

        #endregion
        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }
}
