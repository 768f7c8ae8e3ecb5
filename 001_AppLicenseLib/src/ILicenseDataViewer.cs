using Com.EltaNex.Common.ToolBox;
using Desaware.MachineLicense20;

namespace AppLicenseLib
{
    /// <summary>
    /// FillDataViewer calls either SetErrorStatus alone, or AddData and SetSerialCode and possibly
    /// SetLicenseKey. It never takes both paths in one call.
    /// </summary>
    public interface ILicenseDataViewer
    {
        /// <summary>
        /// Get or Set the LicenseManager
        /// </summary>
        ILicenseManager LicenseManager { set; get;}

        /// <summary>
        /// Add additional data
        /// </summary>
        /// <param name="name">Name of data</param>
        /// <param name="value">Value of data</param>
        void AddData(string name, string value);

        /// <summary>
        /// Set the serial code
        /// </summary>
        /// <param name="serialCode">serial code</param>
        void SetSerialCode(string serialCode);

        /// <summary>
        /// Set License key/ DLSC read key
        /// </summary>
        /// <param name="licenseKey">licensekey or DLSC</param>
        void SetLicenseKey(string licenseKey);

		/// <summary>
		/// Set error status
		/// </summary>
		/// <param name="message">Error message</param>
    	void SetErrorStatus(ValidationStatus message);
    }
}
