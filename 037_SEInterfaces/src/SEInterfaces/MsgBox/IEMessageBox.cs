/*
 * Message box assembled piece by piece: title, message, write-only icon, buttons each paired with
 * a click result later read through ClickResult, a detail button taking lines, flashing and
 * layout.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace SEInterfaces.MsgBox
{
    public interface IEMessageBox
    {
        Form CurrentForm { get; }
        string Title { get; set; }
        string Message { get; set; }
        MessageBoxIcon MessageIcon { set; }
        Button AddButton(String textKey, object clickResult);
        object ClickResult { get; }
        void StartFlash();
        Button AddDetailButton(String textKey, IList<string> details);
        void DoLayout();
    }
}
