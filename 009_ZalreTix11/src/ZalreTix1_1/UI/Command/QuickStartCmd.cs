/*
 * Opens a guide document kept in a folder under the common application data directory. It first
 * checks the local copy against a SHA-1 digest published online, and downloads a new copy through
 * UserGuideForm when the file is missing or the digests differ. main.Downloading blocks
 * overlapping runs; it stays set while the download form is open and is cleared in usg_Closed,
 * which then opens the file.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Com.EltaNex.Common.ToolBox;
using ZalreTix1_1.UI.TODO;
using SEInterfaces.MsgBox;

namespace ZalreTix1_1.UI.Command
{
	internal class QuickStartCmd : SEUICommand
	{
		private readonly SEUIMain main;
		private readonly string fileName;
		private readonly string shaUrl;
		private readonly string downUrl;
		public QuickStartCmd(SEUIMain main, string fileName, string shaUrl, string downloadUrl)
		{
			this.main = main;
			this.fileName = fileName;
			this.shaUrl = shaUrl;
			downUrl = downloadUrl;
		}
		public void OpenGuide(string filename)
		{
			try {
				string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DrareNor");
				path = Path.Combine(path, filename);
				// Process.Start opens the file with the program the shell associates with it; a
				// missing file becomes an exception whose message is shown as the error text.
				if(File.Exists(path)) System.Diagnostics.Process.Start(path);
				else throw new Exception("Error.UserGuideNotFound");
			}
			catch(Exception ex) {
				MessageBoxHelper.Get().ShowError(main.Handle, ex.Message);
			}
		}
		private void usg_Closed(object sender, EventArgs e)
		{
			main.Downloading = false;
			var usg = sender as UserGuideForm;
			if(usg == null)
				return;
			string directoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DrareNor");
			string filePath = Path.Combine(directoryPath, usg.FileName);
			// filePath is already rooted, so the Path.Combine inside OpenGuide returns it
			// unchanged.
			OpenGuide(filePath);
		}
		private void usg_Error(object sender, ErrorEventArgs e)
		{
			MessageBoxHelper.Get().ShowError(main.Handle, e.GetException().Message);

			var usg = sender as Form;
			if(usg != null)
				usg.Close();
		}
		public override void Execute()
		{
			bool release = false;
			try {
				// A call made while a download is still running does nothing.
				if(!main.Downloading) {
					main.Downloading = true;
					// release records that this call owns the Downloading flag, so finally clears
					// it unless the download form takes the flag over below.
					release = true;
					string dirPath =
						Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
						"DrareNor");
					string path =
						Path.Combine(dirPath, fileName);

					bool showPdfForm;
					string hashUrl = "https://downloads.example/upload/Download/" + shaUrl;
					string downloadingUrl = "https://downloads.example/upload/Download/" + downUrl;

					if(File.Exists(path)) {
						try {
							string text = FileHelper.LoadURL(hashUrl, string.Empty, string.Empty);
							string hash = string.Empty;
							using(FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read)) {
								var alg = new System.Security.Cryptography.SHA1Managed();
								byte[] thash = alg.ComputeHash(fs);
								// Each byte becomes two lowercase hex digits, so the 20-byte
								// digest gives a 40-character string; for example, byte 0x0A gives
								// "0a".
								foreach(byte b in thash)
									hash += String.Format("{0:x2}", b);
							}
							showPdfForm = (hash != text);
						}
						catch(System.Net.WebException) {
							// If the published digest cannot be fetched, the existing local copy
							// is opened instead.
							showPdfForm = false;
						}
					}
					else
						showPdfForm = true;

					if(showPdfForm) {
						UserGuideForm usg = new UserGuideForm();
						usg.Error += new ErrorEventHandler(usg_Error);
						usg.Closed += new EventHandler(usg_Closed);
						usg.FileName = fileName;
						usg.DirectoryPath = dirPath;
						usg.DownloadUrl = downloadingUrl;
						usg.AutoClose = true;
						usg.Show(main);
						usg.Start();
						// From here on, usg_Closed resets main.Downloading when the form closes.
						release = false;
					}
					else {
						OpenGuide(path);
					}
				}
			}
			catch(Exception ex) {
				MessageBoxHelper.Get().ShowError(main.Handle, ex.Message);
			}
			finally {
				if(release)
					main.Downloading = false;
			}
		}
	}
}
