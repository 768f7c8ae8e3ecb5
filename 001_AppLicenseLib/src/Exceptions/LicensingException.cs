/*
 * Base exception for licensing failures, offering the three standard Exception constructors.
 */
using System;

namespace AppLicenseLib.Exceptions
{
	public class LicensingException:Exception
	{
		public LicensingException(string message, Exception innerException)
			: base(message, innerException)
		{ }

		public LicensingException(string message)
			: base(message)
		{ }

		public LicensingException()
		{ }
	}
}
