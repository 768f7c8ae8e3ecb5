/*
 * Abstract Windows Forms base that shows modal, localized message boxes and a buy-more-info
 * dialog. Subclasses supply the owner-window lookup, the two dialog factories and Translate. One
 * process-wide helper is registered once with Init and fetched with Get. Each public
 * ShowMessageBox overload runs an InternalShowMessageBox on the form's UI thread via Invoke, and
 * that method builds the box, adds buttons and details, shows it modally, and returns its
 * ClickResult. The convenience methods translate resource keys, pick the title, buttons and icon,
 * and map the result to a DialogResult.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;

namespace SEInterfaces.MsgBox
{
    public abstract class MessageBoxHelper :
        Form,
        IMessageBoxHelper
    {
        /// <summary>
        /// Turns a raw handle into the owner passed to ShowDialog. The parameterless overloads pass
        /// IntPtr.Zero, so implementations must accept it.
        /// </summary>
        public abstract IWin32Window GetWindow(IntPtr hwnd);

        protected abstract IEMessageBox CreateMessageBox();
        protected abstract Form CreateBuyMoreInfo(string message);
        protected abstract string Translate(string key, params string[] args);

        /// <summary>
        /// Win32 GetAncestor import, exposed publicly for callers. Because SetLastError is true,
        /// Marshal.GetLastWin32Error can report why a call failed.
        /// </summary>
        [DllImport("USER32.DLL", EntryPoint = "GetAncestor", SetLastError = true)]
        public static extern IntPtr GetAncestor(IntPtr hwnd, uint gaFlags);

        /// <summary>
        /// Static, so it is shared by every instance and thread in the process. Init sets it and
        /// Get reads it.
        /// </summary>
        private static IMessageBoxHelper helper = null;

        public static void Init(IMessageBoxHelper msgBoxHelper)
        {
            // A second Init throws even when the same instance is passed. Init(null) leaves the
            // helper unset, so a later Init can still succeed.
            if(helper == null)
                helper = msgBoxHelper;
            else
                throw new Exception("MessageBox helper already initialized");
        }

        public static IMessageBoxHelper Get()
        {
            // Calling Get before Init throws NullReferenceException with the message below, rather
            // than returning null.
            if(helper == null)
                throw new NullReferenceException("MessageBox helper not initialized");

            return helper;
        }

        private delegate void WriteLogDelegate(object error);
        /// <summary>
        /// Only string values are traced, each prefixed with "SEMB &gt; ". Other types and null are
        /// ignored, and any exception thrown while tracing is swallowed.
        /// </summary>
        private static void WriteLog(object error)
        {
            try
            {
                if(error == null
                    || !(error is string)
                ) return;

                Trace.WriteLine("SEMB > " + error);
            }
            catch { }
        }

        public object ShowMessageBox(IntPtr handle, string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return this.ShowMessageBox(handle, message, title, buttons, icon, null);
        }

        public object ShowMessageBox(IntPtr handle, string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon, IList<string> details)
        {
            // The delegate below fills this captured variable. Invoke is synchronous, so the value
            // is set before the return further down.
            object clickResult = null;

            MethodInvoker act = delegate()
            {
                this.InternalShowMessageBox(handle, message, title, buttons, icon, out clickResult, details);
            };

            // When called from a thread other than the form's own, Invoke marshals the call and
            // blocks until the modal box closes. On the UI thread the box is shown directly.
            if(this.InvokeRequired)
                this.Invoke(act);
            else
                act();

            return clickResult;
        }
                
        public object ShowMessageBox(IntPtr handle, string message, string title, Dictionary<string, object> buttons)
        {
            // Uses the dictionary overload without an icon and passes no details.
            return this.ShowMessageBox(handle, message, title, buttons, (IList<string>)null);
        }

        public object ShowMessageBox(IntPtr handle, string message, string title, Dictionary<string, object> buttons, MessageBoxIcon icon, IList<string> details)
        {
            object clickResult = null;

            MethodInvoker act = delegate()
            {
                // Same marshalling as above. This path calls the internal overload that also sets
                // an icon.
                this.InternalShowMessageBox(handle, message, title, icon, buttons, out clickResult, details);
            };

            if(this.InvokeRequired)
                this.Invoke(act);
            else
                act();

            return clickResult;
        }
        public object ShowMessageBox(IntPtr handle, string message, string title, Dictionary<string, object> buttons, IList<string> details)
        {
            object clickResult = null;

            MethodInvoker act = delegate()
            {
                this.InternalShowMessageBox(handle, message, title, buttons, out clickResult, details);
            };

            if(this.InvokeRequired)
                this.Invoke(act);
            else
                act();

            return clickResult;
        }

        public DialogResult AskConfirm(IntPtr owner, string contentKey, params string[] args)
        {
            return AskConfirm(null, owner, contentKey, args);
        }

        public DialogResult AskConfirm(IList<string> details, IntPtr owner, string contentKey, params string[] args)
        {
            // Shows Yes and No under the translated "se_confirm" title, with the content key
            // formatted with args.
            object clickResult = this.ShowMessageBox(owner, this.Translate(contentKey, args), this.Translate("se_confirm"),
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, details);

            // Any result that is not a DialogResult, including null, becomes DialogResult.None.
            if(clickResult is DialogResult)
                return (DialogResult)clickResult;
            else
                return DialogResult.None;
        }

        public DialogResult AskConfirm(string contentKey, params string[] args)
        {
            // IntPtr.Zero leaves it to GetWindow to choose an owner.
            return AskConfirm(IntPtr.Zero, contentKey, args);
        }

       public void ShowMessage(IntPtr owner, string titleKey, string contentKey, params string[] args)
        {
            // Information icon with an OK button. The click result is ignored.
            this.ShowMessageBox(owner, this.Translate(contentKey, args), this.Translate(titleKey),
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public void ShowError(IntPtr owner, string contentKey, params string[] args)
        {
            string message = this.Translate(contentKey, args);

            // The translated message is traced asynchronously with BeginInvoke, so the trace runs
            // on a pool thread and never holds up the dialog.
            WriteLogDelegate writelog = WriteLog;
            writelog.BeginInvoke(message, null, null);
            this.ShowMessageBox(owner, message, this.Translate("Title.MessageBox.Error"),
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void ShowError(string contentKey, params string[] args)
        {
            this.ShowError(IntPtr.Zero, contentKey, args);
        }

        public void ShowError(IntPtr owner, Exception ex)
        {
            // Passes "Unexpected Error: {0}" to Translate with the full ex.ToString() as the
            // argument. The box therefore shows the exception type, message and stack trace.
            this.ShowError(owner, "Unexpected Error: {0}", ex.ToString());
        }

        public void ShowError(IntPtr owner, Exception ex, bool showDetails)
        {
            if(showDetails == true)
                this.ShowError(owner, ex);
            else
            {
                // The full text goes only to the trace. The box shows ex.Message untranslated,
                // under the translated error title.
                string message = this.Translate("Unexpected Error: {0}", ex.ToString());

                WriteLogDelegate writelog = WriteLog;
                writelog.BeginInvoke(message, null, null);
                this.ShowMessageBox(owner, ex.Message, this.Translate("Title.MessageBox.Error"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void ShowError(Exception ex)
        {
            this.ShowError(IntPtr.Zero, ex);
        }

        public DialogResult ShowAlert(IntPtr owner, string contentKey, params string[] args)
        {
            object clickResult = this.ShowMessageBox(owner, this.Translate(contentKey, args), this.Translate("Title.MessageBox.Alert"),
                MessageBoxButtons.OK, MessageBoxIcon.Warning);

            // As in AskConfirm, a result that is not a DialogResult maps to None.
            if(clickResult is DialogResult)
                return (DialogResult)clickResult;
            else
                return DialogResult.None;
        }

        public DialogResult ShowAlert(string contentKey, params string[] args)
        {
            return this.ShowAlert(IntPtr.Zero, contentKey, args);
        }

       public DialogResult ShowInfo(IList<string> details, IntPtr owner, string contentKey, params string[] args)
        {
            // Details, when present, add an extra details button to the box.
            object clickResult = this.ShowMessageBox(owner, this.Translate(contentKey, args), this.Translate("Title.MessageBox.Info"),
                MessageBoxButtons.OK, MessageBoxIcon.Information, details);

            if(clickResult is DialogResult)
                return (DialogResult)clickResult;
            else
                return DialogResult.None;
        }

        public DialogResult ShowInfo(IntPtr owner, string contentKey, params string[] args)
        {
            return this.ShowInfo(null, owner, contentKey, args);
        }

        public DialogResult ShowInfo(string contentKey, params string[] args)
        {
            return this.ShowInfo(IntPtr.Zero, contentKey, args);
        }

        public void ShowBuyMoreInfo(IntPtr handle, string message, string title)
        {
             // Uses the same UI-thread marshalling as ShowMessageBox, but returns nothing.
             MethodInvoker act = delegate()
            {
                this.InternalShowBuyMoreInfo(handle, message, title);
            };

            if(this.InvokeRequired)
                this.Invoke(act);
            else
                act();
        }

        private void InternalShowBuyMoreInfo(IntPtr handle, string message, string title)
        {
            // The dialog comes from the subclass factory, gets its caption from title, and is
            // shown modally over the resolved owner.
            IWin32Window mainWindow = this.GetWindow(handle);
            Form buyMoreInfo = this.CreateBuyMoreInfo(message);
            buyMoreInfo.Text = title;
            buyMoreInfo.ShowDialog(mainWindow);
        }
        
        private void InternalShowMessageBox(IntPtr handle, string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon, out object clickResult, IList<string> details)
        {
            // Each call builds a new box from the factory. This overload sets the icon, buttons,
            // details, title and message before DoLayout, so the layout sees all of them.
            IWin32Window mainWindow = this.GetWindow(handle);
            IEMessageBox mbox = this.CreateMessageBox();

            mbox.MessageIcon = icon;
            this.AddButtons(mbox, buttons);
            // The details button is added only for a non-empty list. Both null and an empty list
            // skip it.
            if(details != null && details.Count > 0)
            {
                mbox.AddDetailButton(this.Translate("Button.Details"), details);
            }
            mbox.Title = title;
            mbox.Message = message;
            mbox.DoLayout();
            // Flashing starts before ShowDialog because ShowDialog blocks until the box closes.
            mbox.StartFlash();
            mbox.CurrentForm.ShowDialog(mainWindow);
            // Read only after the modal dialog has returned, so it reflects the button that closed
            // the box.
            clickResult = mbox.ClickResult;
        }

        /// <summary>
        /// Maps each standard MessageBoxButtons value to translated buttons, in the order written,
        /// each tied to its DialogResult. A value not listed here adds no buttons.
        /// </summary>
        private void AddButtons(IEMessageBox msgBox, MessageBoxButtons buttons)
        {
            switch(buttons)
            {
                case MessageBoxButtons.AbortRetryIgnore :
                    msgBox.AddButton(this.Translate("Button.Abort"), DialogResult.Abort);
                    msgBox.AddButton(this.Translate("Button.Retry"), DialogResult.Retry);
                    msgBox.AddButton(this.Translate("Button.Ignore"), DialogResult.Ignore);
                    break;

                case MessageBoxButtons.OK :
                    msgBox.AddButton(this.Translate("Button.OK"), DialogResult.OK);
                    break;

                case MessageBoxButtons.OKCancel :
                    msgBox.AddButton(this.Translate("Button.OK"), DialogResult.OK);
                    msgBox.AddButton(this.Translate("Button.Cancel"), DialogResult.Cancel);
                    break;

                case MessageBoxButtons.RetryCancel :
                    msgBox.AddButton(this.Translate("Button.Retry"), DialogResult.Retry);
                    msgBox.AddButton(this.Translate("Button.Cancel"), DialogResult.Cancel);
                    break;

                case MessageBoxButtons.YesNo :
                    msgBox.AddButton(this.Translate("Button.Yes"), DialogResult.Yes);
                    msgBox.AddButton(this.Translate("Button.No"), DialogResult.No);
                    break;

                case MessageBoxButtons.YesNoCancel :
                    msgBox.AddButton(this.Translate("Button.Yes"), DialogResult.Yes);
                    msgBox.AddButton(this.Translate("Button.No"), DialogResult.No);
                    msgBox.AddButton(this.Translate("Button.Cancel"), DialogResult.Cancel);
                    break;
            }
        }

        /// <summary>
        /// The dictionary keys are used as button labels without translation, and each value is
        /// what ClickResult returns when that button is clicked. Buttons follow the dictionary's
        /// enumeration order. Unlike the enum-based overload, flashing starts before the content is
        /// set.
        /// </summary>
        private void InternalShowMessageBox(IntPtr handle, string message, string title, MessageBoxIcon icon, Dictionary<string, object> buttons, out object clickResult, IList<string> details)
        {
            IWin32Window mainWindow = this.GetWindow(handle);
            IEMessageBox mbox = this.CreateMessageBox();

            mbox.StartFlash();
            mbox.Title = title;
            mbox.Message = message;
            mbox.MessageIcon = icon;
            foreach(KeyValuePair<string, object> pair in buttons)
            {
                // Add buttons only if there is something to do
                if(pair.Value != null)
                    mbox.AddButton(pair.Key, pair.Value);
            }

            if(details != null && details.Count > 0)
                mbox.AddDetailButton(this.Translate("Button.Details"), details);

            mbox.DoLayout();
            mbox.CurrentForm.ShowDialog(mainWindow);
            clickResult = mbox.ClickResult;
        }

        /// <summary>
        /// Same as the overload above except that MessageIcon is never set, so the box keeps
        /// whatever icon CreateMessageBox gives it.
        /// </summary>
        private void InternalShowMessageBox(IntPtr handle, string message, string title, Dictionary<string, object> buttons, out object clickResult, IList<string> details)
        {
            IWin32Window mainWindow = this.GetWindow(handle);
            IEMessageBox mbox = this.CreateMessageBox();

            mbox.StartFlash();
            mbox.Title = title;
            mbox.Message = message;
            foreach(KeyValuePair<string, object> pair in buttons)
            {
                // Add buttons only if there is something to do
                if(pair.Value != null)
                    mbox.AddButton(pair.Key, pair.Value);
            }

            if(details != null && details.Count > 0)
                mbox.AddDetailButton(this.Translate("Button.Details"), details);

            mbox.DoLayout();
            mbox.CurrentForm.ShowDialog(mainWindow);
            clickResult = mbox.ClickResult;
        }
    }
}
