/*
 * Full license manager around a ClientLicense. DoVerify moves to the owner's UI thread, checks the
 * license without requesting one, and when unlicensed shows the collector's code-entry form and
 * installs the entered code. A direct install and the DeferredInstallComplete event both end in
 * PostInstall, which runs the optional action and then raises PostInstallOrVerify. FillDataViewer
 * copies custom data, serial and the certificate's install key into the viewer.
 */
using Com.EltaNex.Common.ToolBox;
using System;
using Desaware.MachineLicense20;
using System.Windows.Forms;
using System.Security.Cryptography;
using AppLicenseLib.Exceptions;
using AppLicenseLib.DLSC;
using System.Collections.Specialized;

namespace AppLicenseLib.Manager
{
	public class ZalreTixLicenseManager : BaseLicenseManager
	{
		private readonly ClientLicense clientLicense;
		private readonly ICodeEntryInputCollector inputCollector;
		private readonly IPostInstallVerifyAction postInstallVerifAction;

		/// <summary>
		/// The license and collector are required; the post-install action may be null. Subscribing
		/// to deferred completion lets PostInstall run later when that event fires.
		/// </summary>
		public ZalreTixLicenseManager(ClientLicense clientLicense, ICodeEntryInputCollector collector, IPostInstallVerifyAction postInstallVerifAction)
		{
			if(clientLicense == null) throw new ArgumentNullException("clientLicense");
			if(collector == null) throw new ArgumentNullException("collector");
			this.clientLicense = clientLicense;
			this.postInstallVerifAction = postInstallVerifAction;
			inputCollector = collector;

			this.clientLicense.DeferredInstallComplete += new Desaware.MachineLicense20.ClientLicense.DeferredInstallCompleteEventHandler(clientLicense_DeferredInstallComplete);
		}

		public override ClientLicense ClientLicense
		{
			get { return clientLicense; }
		}

		public override DialogResult DoVerify(IWin32Window owner, LicenseDoVerifyCallBack callBack)
		{
			DialogResult ret = DialogResult.Cancel;

			// If this call is made from a non GUI thread, invoke it in GUI thread
			Control c = Control.FromHandle(owner.Handle);
			if (c.InvokeRequired)
			{
				// The lambda re-enters this method on the UI thread and stores its result in ret;
				// Invoke waits for it before ret is returned.
				MethodInvoker dlgt = () => { ret = DoVerify(owner, callBack); };
				c.Invoke(dlgt);
				return ret;
			}

			// From this point on, we are guaranteed to be in GUI
			this.clientLicense.VerifyLicense(false); // Dont allow license request

			ApplicationLicenseType licenseType = this.LicenseType;
			// Demo and deferred states return OK without showing any form.
			if(licenseType == ApplicationLicenseType.NotLicensed)
            {
                // Callback
                if (callBack != null) callBack();

                // Suspend Wait Form. 

                Com.EltaNex.Common.ToolBox.WaitFormManager.SuspendVisibility();

                inputCollector.LicenseManager = this;
				Form licenseForm = inputCollector.GetCodeEntryCollectorForm();
                // Install throws LicensingException for an invalid code; it propagates out of
                // DoVerify and skips the resume call below.
                if (licenseForm.ShowDialog(owner) == DialogResult.OK)
                {
                    Install(inputCollector);
					// Resume Wait Form. 
                    Com.EltaNex.Common.ToolBox.WaitFormManager.ResumeVisibility();
                    ret = DialogResult.OK;
                }
                else ret = DialogResult.Cancel;
            }
            else ret = DialogResult.OK;

			return ret;
		}

		public override void FillDataViewer(ILicenseDataViewer viewer)
		{
			if(viewer == null) throw new ArgumentNullException("viewer");

			ValidationStatus validStatus = clientLicense.VerifyLicense(true);	// Allow license request
			if(validStatus == ValidationStatus.Certified || validStatus == ValidationStatus.TemporarilyCertified)
			{

				StringDictionary customData = clientLicense.CustomData;
				if(customData != null)
				{
					foreach(string key in customData.Keys)
					{
						viewer.AddData(key, customData[key]);
					}

				}
				viewer.SetSerialCode(clientLicense.InstallationSerial);
				// The install key comes from the certificate file itself, only for a full license;
				// if the file cannot be read the key is not set.
				if(clientLicense.Licensed)
					{
						DLSCFile dlscFile; 
						dlscFile = new DLSCFile(clientLicense.LicenseFilePath);
						if (dlscFile.SuccessfulRead)
						{
							viewer.SetLicenseKey(dlscFile.InstallKey); 
						}
					}

			}
			else viewer.SetErrorStatus(validStatus);

		}

        #region Private Methods

        /// <summary>
        /// The code is checked before installing, so an invalid code throws and nothing is
        /// installed. The wait form is shown during the install and suspended again in finally,
        /// even when this throws.
        /// </summary>
        private void Install(ICodeEntryInputCollector collector)
		{
			try
			{
				Com.EltaNex.Common.ToolBox.WaitFormManager.ResumeVisibility();
				if(collector == null) throw new ArgumentNullException("collector");
				
				if (!ClientLicense.VerifyInstallationCode(collector.InstallCode))
					throw new LicensingException("Invalid license");

				StringDictionary dic = collector.CustomData;
				// A null or empty collection is stored as null rather than as an empty dictionary.
				if(dic != null && dic.Count > 0) clientLicense.CustomData = dic;
				else clientLicense.CustomData = null;

				InstallErrorResults results = clientLicense.InstallLicense(collector.InstallCode, collector.InstallModesOption);

				PostInstall(false, results);
			}
			finally
			{
				Com.EltaNex.Common.ToolBox.WaitFormManager.SuspendVisibility();
			}
		}

		/// <summary>
		/// deferredInstall picks the hook: true runs DoAfterVerification, false DoAfterInstall; the
		/// event is raised in either case, after the hook.
		/// </summary>
		private void PostInstall(bool deferredInstall, InstallErrorResults result)
		{
			PostInstallOrVerifyArgs args = new PostInstallOrVerifyArgs(deferredInstall, result);

			if(postInstallVerifAction != null)
			{
				if(deferredInstall) postInstallVerifAction.DoAfterVerification(args);
				else postInstallVerifAction.DoAfterInstall(args);
			}
			OnPostInstallOrVerify(args);
		}
		#endregion

		public override ApplicationLicenseType LicenseType
		{
			get
			{
				// The base state comes from Licensed, then DemoVersion, and deferred flags
				// override it; e.g. Licensed with DeferredLicense gives DeferredLicense,
				// DemoVersion with DeferredLicense gives DeferredDemo, and with all three set the
				// second override wins.
				ApplicationLicenseType license;
				if(clientLicense.Licensed)
				{
					license = ApplicationLicenseType.Licensed;
				}
				else
				{
					if(clientLicense.DemoVersion)
					{
						license = ApplicationLicenseType.Demo;
					}
					else
					{
						license = ApplicationLicenseType.NotLicensed;
					}
				}
				if(clientLicense.Licensed && clientLicense.DeferredLicense)
					license = ApplicationLicenseType.DeferredLicense;
				if(clientLicense.DemoVersion && clientLicense.DeferredLicense)
					license = ApplicationLicenseType.DeferredDemo;

				return license;
			}
		}

		private void clientLicense_DeferredInstallComplete(object Sender, ClientLicenseEventArgs e)
		{
			PostInstall(true, e.InstallResults);
		}
	}
}
