/*
 * Shows the license text, an RTF file in the executable's folder, in a LicenseFileForm owned by
 * the given parent control.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using ZalreTix1_1.UI.TODO;
using SEInterfaces.MsgBox;

namespace ZalreTix1_1.UI.Command
{
	internal class ShowLicenseCmd : SEUICommand
	{
		private readonly Control parent;
		public ShowLicenseCmd(Control parent)
		{
			this.parent = parent;
		}

		public override void Execute()
		{
			try
			{
				string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				// The file name comes from a localized string, so each language can point to its
				// own license file.
				string path = Path.Combine(dir, LocalizedString.Get("License.File"));
				// If the file is missing, nothing is shown and no error is reported.
				if (File.Exists(path))
				{
					string rtf = File.ReadAllText(path);

					new LicenseFileForm() { RtfText = rtf }.Show(parent);
				}
			}
			catch (Exception ex)
			{
				MessageBoxHelper.Get().ShowError(parent.Handle, ex, false);
			}
		}
	}
}
