/*
 * Opens a file either through the program registered for its extension or through an open-with
 * dialog where the user picks a program. OpenFile uses HasExecutable to test for an association.
 * If one exists, it prefers an OfficeDocumentService and otherwise starts the file through the
 * shell. It falls back to OpenFileWith when no association is found or the shell launch fails with
 * native error 1155. OpenFileWith runs the dialog and returns the started process and any document
 * service. When the chosen program is a shell program, the extension's default is switched for the
 * launch and then put back unless the user asked to keep it.
 */
namespace ZalreTix.Client.Windows
{
    using Com.EltaNex.Tools;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Windows.Forms;
    using global::Windows.FileAssociation;

    public static class OpenWithManager
    {
        /// <summary>
        /// Returns true only when the extension has an association entry and either FindExecutable
        /// yields a path or the associated-programs dictionary has an entry. The argument checks
        /// throw before the try, but any exception from the lookups yields false.
        /// </summary>
        public static bool HasExecutable(string fileName, out string executable)
        {
            executable = string.Empty;
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName");
            if (!File.Exists(fileName))
                throw new FileNotFoundException(string.Format("File '{0}' not found", fileName), fileName);
            var exists = false;
            try
            {
                executable = global::Windows.FileAssociationHelper.FindExecutable(fileName);
                var fai = new FileAssociationInfo(Path.GetExtension(fileName));
                if (fai.Exists)
                {
                    if (string.IsNullOrEmpty(executable))
                    {
                        // Takes the Program of the first entry only. An empty dictionary leaves
                        // exists false and executable empty.
                        var dict = global::Windows.FileAssociationHelper.GetAssociatedProgams(fileName);
                        foreach (var kvp in dict)
                        {
                            executable = kvp.Value.Program;
                            exists = true;
                            break;
                        }
                    }
                    else
                        exists = true;
                }
            }
            catch
            {
                exists = false;
            }
            return exists;
        }

        public static Process OpenFile(string fileName, IWin32Window parentForm, out OfficeDocumentService ods)
        {
            Process process = null;
            ods = null;
            string executable;
            if (HasExecutable(fileName, out executable))
            {
                try
                {
                    // When a document service can be created for the file, it is handed back
                    // through ods and no process is started, so the method returns null.
                    ods = OfficeDocumentService.CreateServiceFromFileName(fileName);
                    if (ods == null)
                    {
                        // With UseShellExecute the shell chooses the associated program.
                        // EnableRaisingEvents lets callers receive the Exited event.
                        process = Process.Start(new ProcessStartInfo { UseShellExecute = true, CreateNoWindow = true, FileName = fileName });
                        if (process != null)
                            process.EnableRaisingEvents = true;
                    }
                }
                catch (Win32Exception ex)
                {
                    // Any other Win32 failure is rethrown to the caller.
                    if (ex.NativeErrorCode == 1155)
                    {
                        //No Association is defined for this extension
                        process = OpenFileWith(fileName, parentForm, out ods);
                    }
                    else
                        throw;
                }
            }
            else
                process = OpenFileWith(fileName, parentForm, out ods);
            return process;
        }

        /// <summary>
        /// Returns null with ods null when the dialog is cancelled or no program is selected.
        /// </summary>
        private static Process InternalOpenFileWith(OpenWithForm owf, string fileName, out OfficeDocumentService ods)
        {
            Process process = null;
            ods = null;
            owf.FileName = fileName;
            if (owf.ShowDialog() == DialogResult.OK)
            {
                string oldApp;
                string oldProgId;
                var extension = Path.GetExtension(owf.FileName);
                var item = owf.SelectedProgram;
                if (item == null)
                    return process;

                if (item.UseShell)
                {

                    // Makes the chosen program the extension's default so the shell launch below
                    // opens the file with it. The previous application and ProgId come back in
                    // oldApp and oldProgId.
                    ApplicationInfo.SetDefaultApplication(extension, owf.SelectedProgram.Application, owf.SelectedProgram.ProgId, out oldApp, out oldProgId);
                    ods = OfficeDocumentService.CreateServiceFromFileName(owf.FileName);
                    if (ods == null)
                    {
                        process = Process.Start(new ProcessStartInfo(owf.FileName) { UseShellExecute = true, ErrorDialog = true });
                        if (process != null)
                            process.EnableRaisingEvents = true;
                    }

                    // Saves the previous values because the restoring call below overwrites oldApp
                    // and oldProgId with its own out values.
                    var shellApp = oldApp;
                    var shellApplicationProgId = oldProgId;

                    // Puts the previous default back after the launch unless the user asked to
                    // keep using this program.
                    if (!owf.UseSameProgram)
                    {
                        ApplicationInfo.SetDefaultApplication(extension, shellApp, shellApplicationProgId, out oldApp, out oldProgId);
                    }
                }
                else
                {
                    ods = OfficeDocumentService.CreateServiceFromFileName(item.ExecutablePath);
                    if (ods == null)
                    {
                        // Quotes the file name so a path containing spaces reaches the program as
                        // a single argument.
                        process = Process.Start(new ProcessStartInfo(item.ExecutablePath) { Arguments = string.Format("\"{0}\"", owf.FileName), UseShellExecute = true, ErrorDialog = true });
                        if (process != null)
                            process.EnableRaisingEvents = true;
                        // Registers the executable as an application only when the file has an
                        // extension.
                        if (!string.IsNullOrEmpty(extension))
                        {
                            ApplicationInfo.CreateApplication(item.ExecutablePath);
                        }
                    }
                    // A directly chosen executable becomes the extension's default only on
                    // request.
                    if (owf.UseSameProgram)
                    {
                        ApplicationInfo.SetDefaultApplication(extension, owf.SelectedProgram.Application, owf.SelectedProgram.ProgId, out oldApp, out oldProgId);
                    }
                }
            }
            return process;
        }

        public static Process OpenFileWith(string fileName, IWin32Window parentForm, out OfficeDocumentService ods)
        {
            OfficeDocumentService t = null;
            Process p = null;

            ods = null;
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName");
            if (!File.Exists(fileName))
                throw new FileNotFoundException(string.Format("File '{0}' not found", fileName), fileName);
            var owf = new OpenWithForm();
            owf.FileName = fileName;
            // The delegate stores its results in captured locals because out parameters cannot be
            // used inside an anonymous method.
            MethodInvoker mi = delegate
            {
                OfficeDocumentService t1;
                p = InternalOpenFileWith(owf, fileName, out t1);
                t = t1;
            };

            // Invoke runs the delegate synchronously on the form's owning thread, so p and t are
            // set before they are read below.
            if (owf.InvokeRequired)
                owf.Invoke(mi);
            else
                mi();

            ods = t;
            return p;
        }
    }
}
