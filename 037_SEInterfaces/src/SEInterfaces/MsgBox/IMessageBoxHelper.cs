#pragma warning disable 1634, 1691
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Microsoft.Win32;

namespace SEInterfaces.MsgBox
{
    /// <summary>
    /// All activities relative to the messagebox are handled by this helper
    /// Except the ShowMessageBox I don't use the static methods of MessageBox. so the user could use either this class or the message box directly
    /// </summary>
    public interface IMessageBoxHelper
    {
        /// <summary>
        /// Return a MessageBox type variable contains the user clicked button by the keyword used to identified him when creating the MessageBox
        /// use these values instead of y using the IndexOf method to retrieve the localized of the
        /// selected button : this increase the disponibility of this component(1 language or N languages use this method)
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="message"></param>
        /// <param name="title"></param>
        /// <param name="buttons">keys of the buttons to display,that are also the result values of this method</param>
        /// <param name="icon"></param>
        /// <returns></returns>
        object ShowMessageBox(IntPtr handle, String message, String title, MessageBoxButtons buttons, MessageBoxIcon icon);

        /// <summary>
        /// Each dictionary key is a button text key, and the value stored under the clicked key is
        /// what gets returned, so callers compare results against their own values rather than
        /// localized captions.
        /// </summary>
        object ShowMessageBox(IntPtr handle, String message, String title, Dictionary<String, object> buttons);

        //Show messageBox to ask confirmation from user
        DialogResult AskConfirm(IntPtr owner, String contentKey, params string[] args);
        /// <summary>
        /// Without an owner handle the dialog has no parent window, so it may not stay in front of
        /// the calling form.
        /// </summary>
        DialogResult AskConfirm(String contentKey, params string[] args);

        //Show messageBox to tell user
        void ShowMessage(IntPtr owner, string titleKey, String contentKey, params string[] args);
        //Show messageBox to tell error to user
        void ShowError(IntPtr owner, String contentKey, params string[] args);
        /// <summary>
        /// The key-based overloads take a resource key plus format arguments, not text that is
        /// already localized.
        /// </summary>
        void ShowError(String contentKey, params string[] args);
        /// <summary>
        /// An exception overload lets callers report a caught error without building a message key.
        /// </summary>
        void ShowError(IntPtr owner, Exception ex);
        /// <summary>
        /// The showDetails flag chooses whether the exception details are offered as well as the
        /// message.
        /// </summary>
        void ShowError(IntPtr owner, Exception ex, bool showDetails);
        void ShowError(Exception ex);
        //Show messageBox to Alert user
        DialogResult ShowAlert(IntPtr owner, String contentKey, params string[] args);
        /// <summary>
        /// Returns the DialogResult so callers can tell how the alert was closed.
        /// </summary>
        DialogResult ShowAlert(String contentKey, params string[] args);
        //Show messageBox to informe user
        DialogResult ShowInfo(IntPtr owner, String contentKey, params string[] args);
        DialogResult ShowInfo(String contentKey, params string[] args);
        /// <summary>
        /// Return a MessageBox type variable contains the user clicked button by the keyword used to identified him when creating the MessageBox
        /// use these values instead of y using the IndexOf method to retrieve the localized of the
        /// selected button : this increase the disponibility of this component(1 language or N languages use this method)
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="message"></param>
        /// <param name="title"></param>
        /// <param name="buttons">keys of the buttons to display,that are also the result values of this method</param>
        /// <param name="details">ListBox content</param>
        /// <returns></returns>
        object ShowMessageBox(IntPtr handle, String message, String title, Dictionary<String, object> buttons, IList<string> details);

        /// <summary>
        /// Return a MessageBox type variable contains the user clicked button by the keyword used to identified him when creating the MessageBox
        /// use these values instead of y using the IndexOf method to retrieve the localized of the
        /// selected button : this increase the disponibility of this component(1 language or N languages use this method)
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="message"></param>
        /// <param name="title"></param>
        /// <param name="buttons">keys of the buttons to display,that are also the result values of this method</param>
        /// <param name="details">ListBox content</param>
        /// <param name="icon">MessageIcon Type</param>
        /// <returns></returns>
        object ShowMessageBox(IntPtr handle, String message, String title, MessageBoxButtons buttons, MessageBoxIcon icon, IList<string> details);
        /// <summary>
        /// The details list fills the detail ListBox and sits first, before the params array that
        /// must come last.
        /// </summary>
        DialogResult AskConfirm(IList<string> details, IntPtr owner, String contentKey, params string[] args);
        DialogResult ShowInfo(IList<string> details, IntPtr owner, String contentKey, params string[] args);

        /// <summary>
        /// This is the fullest overload, with custom keyed buttons, an icon and a detail list
        /// together.
        /// </summary>
        object ShowMessageBox(IntPtr handle, String message, String title, Dictionary<String, object> buttons, MessageBoxIcon icon, IList<string> details = null);
        /// <summary>
        /// Returns nothing, so the caller cannot learn which button was pressed.
        /// </summary>
        void ShowBuyMoreInfo(IntPtr handle, String message, String title);
    }
}
