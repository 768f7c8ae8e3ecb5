/*
 * Shows the license window owned by the given parent control. Its RTF text comes from a file
 * beside the running assembly, and the file name comes from the localized License.File string, so
 * each language can name its own file. When the file is missing the window opens without text.
 * Failures while building or showing the window are reported through the root PromptFactory.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ZalreTix.Client;
using ZalreTix.Client.Commands;
using ZalreTix.Forms;
using ZalreTix1_1.UI.TODO;
using Com.EltaNex.Common.Localization;

namespace ZalreTix.Commands.Static
{
    /// <summary>Command to display the license window.</summary>
    internal class ShowLicenseCmd : ISECommand
    {
        public ShowLicenseCmd(Control parent)
        {
            this.parent = parent;
        }

        public void Execute(object param)
        {
            Exception ex;
            try
            {
                try
                {
                    string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    string filePath = Path.Combine(path, LocalizedString.Get("License.File"));

                    var license = new LicenseFileForm();
                    if (File.Exists(filePath))
                        license.RtfText = File.ReadAllText(filePath);

                    license.Show(parent);
                }
                catch (Exception uiEx)
                {
                    ex = uiEx;
                    ZalreTix.Client.PM.PMZalreTix.Root.PromptFactory.ShowError(ex, false);
                }
            }
            catch (Exception realEx)
            {
                // This is reached only if reporting the first error throws; that error is then
                // shown through the SESrv prompt.
                ex = realEx;
                SESrv.Instance.Prompt.ShowError(ex, false);
            }
        }

        readonly Control parent;
    }
}
