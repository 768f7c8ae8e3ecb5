/*
 * Sends a stored document to a printer chosen by the user. Files whose extension supports the
 * shell "printto" verb are handed to the associated program with the printer name. Other image
 * files are drawn onto one page through PrintDocument, and any other file is not printed.
 * Documents in the SE folder are deleted after printing: on process exit for the shell path, right
 * after drawing for images.
 */
using System;
using ZalreTix.Remote.Dto;
using System.Windows.Forms;
using ZalreTix.Remote.Server;
using ZalreTix.Client.Windows;
using System.IO;
using System.Diagnostics;
using Com.EltaNex.Common.ToolBox;
using Windows;
using System.Drawing.Printing;
using System.Drawing;
namespace ZalreTix.Client.Commands.WinForms
{
    public class WindowPrinterClass
    {
        private readonly XDocument document;
        private readonly IXDocumentService documentService;
        private readonly PromptFactory prompt;
        /// <summary>
        /// Set when the shell path starts, from IsInSEFolder. p_Exited reads it to decide whether
        /// to delete the printed file.
        /// </summary>
        bool delete;
        string printerName;

        public WindowPrinterClass(XDocument document, IXDocumentService documentService, PromptFactory prompt)
        {
            this.document = document;
            this.documentService = documentService;
            this.prompt = prompt;
            delete = false;
            printerName = string.Empty;
        }
        

        /// <summary>
        /// A missing file is skipped. Any failure while making the file writable or deleting it is
        /// only traced, so cleanup never raises an error to the printing code.
        /// </summary>
        void Delete(string fileName)
        {
            lock (this)
            {
                if (File.Exists(fileName))
                {
                    try
                    {
                        FileHelper.SetReadWrite(fileName);
                        FileHelper.SecureFileDelete(fileName);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Error after print : " + ex);
                    }
                }
            }
        }

        public void Print()
        {
            string command;
            // Checks the association before the printer dialog is shown. command receives the
            // verb's command line but is not used further here.
            bool hasAssociation = FileAssociationHelper.SupportVerb(Path.GetExtension(document.Name), new string[] { "printto" }, out command);

            PrinterSelector ps = new PrinterSelector(prompt);
            if (ps.ShowDialog() == DialogResult.OK)
            {
                printerName = ps.SelectedPrinterName;
                if (!string.IsNullOrEmpty(printerName))
                {
                    string fileName = document.FullPath;
                    // A document not present at FullPath is first written out by the document
                    // service, so both print paths can read it from disk.
                    if (!File.Exists(fileName))
                        documentService.SaveDocumentOnFileSystem(document.Id);


                    if (hasAssociation)
                    {
                        delete = documentService.IsInSEFolder(document.Id);
                        ProcessStartInfo startInfo = new ProcessStartInfo();
                        startInfo.FileName = fileName;
                        startInfo.Verb = "printto";
                        // The printer name is quoted because it is passed as the argument of the
                        // printto verb and may contain spaces.
                        startInfo.Arguments = string.Format("\"{0}\"",printerName);
                        startInfo.CreateNoWindow = true;
                        startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        startInfo.UseShellExecute = true;
                        startInfo.ErrorDialog = true;

                        // With UseShellExecute, Process.Start can return null when no new process
                        // is started. No exit handler is attached then, so the file is not deleted
                        // on that path.
                        Process p = Process.Start(startInfo);
                        if (p != null)
                        {
                            p.EnableRaisingEvents = true;
                            p.Exited += new EventHandler(p_Exited);
                        }
                    }
                    else if (documentService.IsImageExtension(document.Name))
                    {
                        PrintDocument pdoc = new PrintDocument();
                        pdoc.PrinterSettings.PrinterName = printerName;
                        pdoc.PrintPage += new PrintPageEventHandler(pdoc_PrintPage);
                        pdoc.Print();
                    }
                }
            }
        }

        private void pdoc_PrintPage(object sender, PrintPageEventArgs e)
        {
            try
            {
                // Draws the image at the top-left of the margin bounds at its own size. Only one
                // page is produced, since HasMorePages is never set.
                Image img = Image.FromFile(document.FullPath);
                float x = e.MarginBounds.Left;
                float y = e.MarginBounds.Top;
                e.Graphics.DrawImage(img, x, y);
                // The image file is deleted right after drawing, only when it lies in the SE
                // folder.
                if (documentService.IsInSEFolder(document.Id))
                    Delete(document.FullPath);
            }
            catch (Exception ex)
            {
                // Errors while drawing show only the exception message, not the stack trace.
                prompt.ShowError(ex, false);
            }
        }

        void p_Exited(object sender, EventArgs e)
        {
            if (delete)
            {
                Process p = sender as Process;
                if (p != null)
                {
                    // The file to delete is the FileName that Print placed in StartInfo, which is
                    // the document's FullPath.
                    string fileName = p.StartInfo.FileName;
                    Delete(fileName);
                }
            }
        }
    }
}
