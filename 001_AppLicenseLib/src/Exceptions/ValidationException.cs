/*
 * Exception carrying a license validation status, built only through a factory that maps each
 * failing status to a readable message.
 */
using Desaware.MachineLicense20;

namespace AppLicenseLib.Exceptions
{
	public class ValidationException:LicensingException
	{
		private readonly ValidationStatus status;

		private ValidationException(ValidationStatus status, string message)
			: base(message)
		{
			this.status = status;
		}

		public ValidationStatus Status
		{
			get { return this.status; }
		}

		/// <summary>
		/// Returns null for Certified and TemporarilyCertified, so callers must check the result
		/// before throwing it; any other status yields an exception.
		/// </summary>
		public static ValidationException CreateException(ValidationStatus status)
		{
			ValidationException ret = null;
			if(status != ValidationStatus.Certified && status != ValidationStatus.TemporarilyCertified)
			{
				string msg = string.Empty;
				// Failing statuses without a case here still produce an exception, keeping the
				// initial msg value as its message.
				switch(status)
				{
					case ValidationStatus.AppNameUnmatched:
						msg = "The certificate is missing the application element, or it does not match the application name specified for this ClientLicense component";
						break;
					case ValidationStatus.BadCertificate:
						msg = "The digitally signed certificate is invalid or has been modified.";
						break;
					case ValidationStatus.BadCertificateFormat:
						msg = "The format of the license certificate is invalid";
						break;
					case ValidationStatus.DemoNotSupported:
						msg = "The Install key is missing. The application that does not support demonstration licenses";
						break;
					case ValidationStatus.InvalidSystem:
						msg = "The license certificate is not valid on this machine";
						break;
					case ValidationStatus.LicenseExpired:
						msg = "The demo license has expired";
						break;
					case ValidationStatus.VerificationRequired:
						msg = "An internet connection is required to verify the current date for this demo certificate but a connection could not be established with an internet date server.";
						break;
				}

				ret = new ValidationException(status, msg);
			}
			return ret;
		}
	}
}
