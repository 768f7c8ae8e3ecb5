using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Remote;
using Com.EltaNex.Common.ToolBox;
using ZalreTix.Remote.Dto;
using ZalreTix.Client.PM.Task;

namespace ZalreTix.Client.Commands   
{
    /// <summary>
    /// Delegate showing an information box with a title, a message, an icon and buttons
    /// </summary>
    public delegate int ShowInfoBoxDelegate(string title, string message, MessageBoxIcon icon, IList<UIButton> buttons);

    /// <summary>
    /// enum for client prompt type
    /// </summary>
    public enum PromptFactoryType
    {
        /// <summary>
        /// terminal
        /// </summary>
        Terminal,
        /// <summary>
        /// WinForms popup
        /// </summary>
        WinForms,
        /// <summary>
        /// WinForms popups shown by a host other than the client window (the Explorer extension)
        /// </summary>
        Local = WinForms,
    }
}

namespace ZalreTix.Client.Commands
{
    /// <summary>
    /// What a box's ShowDialog returns when the user pressed its first button (OK, Yes).
    /// </summary>
    public static class UIResult
    {
        public const int OK = 0;
    }
}
