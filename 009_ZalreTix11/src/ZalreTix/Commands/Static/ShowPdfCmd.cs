/*
 * Opens a user guide PDF kept in a DrareNor folder under the user's documents, downloading it
 * first when it is missing or out of date. Execute compares the SHA-1 of the local file with a
 * hash text fetched from the download base address. If the hashes differ or the file is missing,
 * it starts a UserGuideForm that downloads the file and opens it with OpenGuide when that form
 * closes. A matching file, or one whose hash cannot be fetched, is opened at once. A static flag
 * stops overlapping Execute calls, from any instance, from running together.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using ZalreTix.Client.Commands;
using ZalreTix.Forms;
using ZalreTix1_1.UI.TODO;
using Com.EltaNex.Common.ToolBox;

namespace ZalreTix.Commands.Static
{
    /// <summary>Command to display the help window.</summary>
    internal class ShowPdfCmd : ISECommand
    {
        /// <summary>
        /// shaUrl and downloadUrl are relative names added to the download base address; fileName
        /// is the local guide file name under the DrareNor documents folder.
        /// </summary>
        public ShowPdfCmd(System.Windows.Forms.Control parent, string fileName, string shaUrl, string downloadUrl)
        {
            this.parent = parent;
            this.fileName = fileName;
            this.shaUrl = shaUrl;
            downUrl = downloadUrl;
        }

        /// <summary>
        /// Opens the file with the shell's default program for its type. A missing file raises an
        /// exception whose message is the Error.UserGuideNotFound key, and it is shown through the
        /// root PromptFactory like any other failure here.
        /// </summary>
        public void OpenGuide(string filename)
        {
            try
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "DrareNor");
                path = Path.Combine(path, filename);

                if (File.Exists(path))
                    Process.Start(path);
                else
                    throw new Exception("Error.UserGuideNotFound");
            }
            catch (Exception ex)
            {
                ZalreTix.Client.PM.PMZalreTix.Root.PromptFactory.ShowError(ex, false);
            }
        }

        private void usg_Closed(object sender, EventArgs e)
        {
            UserGuideForm usg = sender as UserGuideForm;
            if (usg == null) return;

            string tmp_path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "DrareNor");
            string path = Path.Combine(tmp_path, usg.FileName);

            OpenGuide(path);
        }

        /// <summary>
        /// Reports the download error, then closes the form on its own UI thread, using Invoke when
        /// the error is raised from another thread.
        /// </summary>
        private void usg_Error(object sender, ErrorEventArgs e)
        {
            ZalreTix.Client.PM.PMZalreTix.Root.PromptFactory.ShowError(e.GetException(), false);
            var form = sender as System.Windows.Forms.Form;
            if (form != null)
            {
                System.Windows.Forms.MethodInvoker code = () => form.Close();
                if (form.InvokeRequired)
                    form.Invoke(code);
                else
                    code();
            }
        }

        public void Execute(object param)
        {
            try
            {
                // The unlocked check is a quick exit; the second check inside the lock makes sure
                // only one caller sets the flag.
                if (isDownloading) return;
                lock (typeof(ShowPdfCmd))
                {
                    if (isDownloading) return;
                    isDownloading = true;
                }
                string tmp_path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "DrareNor");
                string path = Path.Combine(tmp_path, fileName);
                string url = "https://www.vendor.example/upload/Download/" + shaUrl;
                string urlPdf = "https://www.vendor.example/upload/Download/" + downUrl;

                bool bDownload;

                if (File.Exists(path))
                {
                    try
                    {
                        string sha = FileHelper.LoadURL(url);
                        string Hash = string.Empty;

                        using(FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                        {
                            SHA1 shaM = new SHA1Managed();
                            byte[] result = shaM.ComputeHash(fs);
                            // Each hash byte becomes two lowercase hex digits; for example, bytes
                            // 0x0A and 0xFF give "0aff". The fetched text must match that form
                            // exactly, or the guide is downloaded again.
                            foreach (byte b in result)
                                Hash += string.Format("{0:x2}", b);
                        }
                        bDownload = Hash != sha;
                    }
                    catch (System.Net.WebException)
                    {
                        // When the hash cannot be fetched, the local copy is kept and opened
                        // instead of being downloaded.
                        bDownload = false;
                    }
                }
                else
                    bDownload = true;

                if (bDownload)
                {
                    UserGuideForm form = new UserGuideForm();
                    form.Error += usg_Error;
                    form.Closed += usg_Closed;
                    form.FileName = fileName;
                    form.DirectoryPath = tmp_path;
                    form.DownloadUrl = urlPdf;
                    form.AutoClose = true;
                    form.Show(parent);
                    form.Start();
                }
                else
                {
                    OpenGuide(path);
                }
            }
            catch (Exception ex)
            {
                ZalreTix.Client.PM.PMZalreTix.Root.PromptFactory.ShowError(ex, false);
            }
            finally
            {
                // The flag is cleared in finally, so an error still lets the next call run; it is
                // cleared when Execute returns, whichever path was taken.
                lock (typeof(ShowPdfCmd))
                {
                    if (isDownloading)
                        isDownloading = false;
                }
            }
        }

        readonly System.Windows.Forms.Control parent;
        readonly string fileName;
        readonly string shaUrl;
        readonly string downUrl;
        /// <summary>
        /// The flag is static, so every ShowPdfCmd instance shares it, whatever guide that instance
        /// points to.
        /// </summary>
        private static bool isDownloading = false;
    }
}
