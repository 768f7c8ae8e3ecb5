using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DrareNor.Common.Application;
using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Remote.Logging;
using DrareNor.ToolBox.ErrorHandling;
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
    }
}
