/*
 * Defines the pane tab identifiers and the delegate signatures used to move from one pane to
 * another and to raise action and refresh events.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace UILogic.Panes
{
    public enum PageTab
    {
        Unknown = -1,
        /// <summary>
        /// None is an alias of Unknown, so both equal -1 and compare equal; Nav, the first real
        /// tab, therefore gets 0.
        /// </summary>
        None = Unknown,

        Nav,
        User,
        Group,
        Dir,
        File,
        Find,
        Delegate,
        Message,
        Conference,
        NoAccess,
        Monitoring,
        About,
        Download
    }

    //**********************************************
    public delegate void GotoPaneHandler(PageTab from, PageTab to);

    //**********************************************
    public delegate void SEActionEventHandler(object sender, SEActionEventArgs e);

    //**********************************************
    public delegate void SERefreshEventHandler(object sender, SEActionEventArgs e);
}
