using Desaware.MachineLicense20;
using System.Windows.Forms;
using System.Collections.Specialized;


namespace AppLicenseLib
{
	/// <summary>
	/// Supplies the code entry form and the values Install reads after the form closes with OK.
	/// DoVerify sets LicenseManager before asking for the form.
	/// </summary>
	public interface ICodeEntryInputCollector
	{
		/// <summary>
		/// Installation modes based on user input
		/// </summary>
		InstallationModes InstallModesOption { get; }

		/// <summary>
		/// Code the user has entered to install
		/// </summary>
		string InstallCode { get; }

		/// <summary>
		/// Collection of user data to be installed.
		/// </summary>
		StringDictionary CustomData { get; }

		/// <summary>
		/// Set License Manager
		/// </summary>
		ILicenseManager LicenseManager { set; }

		/// <summary>
		/// Get/Set Retry count.
		/// </summary>
		int RetryCount { get; set; }
		
		/// <summary>
		/// Get user interface, which configures necessary fields to install
		/// </summary>
		/// <returns>UI</returns>
		Form GetCodeEntryCollectorForm();
	}
    

}
