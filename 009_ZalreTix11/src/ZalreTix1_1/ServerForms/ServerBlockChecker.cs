/*
 * Abstract check step bound to a license manager and run through Check. Get returns an
 * EmptyServerCheckMethod, whose Check does nothing. The other subclass, FinalServerCheckMethod,
 * passes a fixed tag, this peer's id and empty version and month strings to a ZalreTixChecker.
 */
using Com.EltaNex.Common.Global;
using AppLicenseLib;

namespace ZalreTix1_1.ServerForms
{
	public abstract class ServerBlockChecker
	{
		private readonly ILicenseManager licenseManager;

		public abstract void Check();

		/// <summary>
		/// Callers get the checker here, so they need not know which subclass runs.
		/// </summary>
		public static ServerBlockChecker Get(ILicenseManager licenseManager)
		{
			return new EmptyServerCheckMethod(licenseManager);
		}

		protected ServerBlockChecker(ILicenseManager licenseManager)
		{
			this.licenseManager = licenseManager;
		}

		protected ILicenseManager LicenseManager
		{
			get { return licenseManager; }
		}
	}

	internal sealed class FinalServerCheckMethod : ServerBlockChecker
	{
		public FinalServerCheckMethod(ILicenseManager licenseManager) : base(licenseManager) { }
		
		public override void Check()
		{
			// Version and month are passed as empty strings, while the tag stays the fixed value
			// "Private".
			string VERSION = string.Empty;
			string Month = string.Empty;
			string Tag = "Private";
			System.Guid PeerId = Data.PeerId;

			Com.EltaNex.Common.ToolBox.Security.ZalreTixChecker checker = new Com.EltaNex.Common.ToolBox.Security.ZalreTixChecker();
			checker.Check("http://www.vendor-updates.example/updates/checkVersion.php", Tag, PeerId.ToString(), VERSION, Month);
		}
	}

	internal sealed class EmptyServerCheckMethod : ServerBlockChecker
	{
		public EmptyServerCheckMethod(ILicenseManager licenseManager) : base(licenseManager){}

		public override void Check()
		{ 
		}
	}
}
