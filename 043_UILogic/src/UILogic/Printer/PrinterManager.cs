using System.ComponentModel;
using System.Windows.Forms;

namespace UILogic.Printer
{
    /// <summary>
    /// Asks the user for the printer to print on, from the program's UI thread.
    /// </summary>
    public static class PrinterManager
    {
        private static ISynchronizeInvoke invoker;

        public static void Init(ISynchronizeInvoke uiThread)
        {
            invoker = uiThread;
        }

        /// <summary>
        /// The printer chosen, null when the user cancels.
        /// </summary>
        public static string GetPrinter(IWin32Window owner)
        {
            if (invoker != null && invoker.InvokeRequired)
                return (string)invoker.Invoke(new GetPrinterHandler(GetPrinter), new object[] { owner });
            using (PrintDialog dialog = new PrintDialog())
            {
                dialog.UseEXDialog = true;
                return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.PrinterSettings.PrinterName : null;
            }
        }

        private delegate string GetPrinterHandler(IWin32Window owner);
    }
}
