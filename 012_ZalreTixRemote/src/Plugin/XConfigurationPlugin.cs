using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Com.EltaNex.Common.Configuration;

namespace ZalreTix.Remote.Plugin
{
    using ZalreTix.Remote.Server;

    /// <summary>
    /// Result of a configuration dialog; Applied keeps the changes and leaves the dialog open.
    /// </summary>
    public enum Exit {Ok, Cancel, Applied, Modify, OK = Ok, Save = Ok, Accept = Applied, Close = Cancel}
    /// <summary>
    /// Raised when a configuration plug-in changes state.
    /// </summary>
    public delegate void StateChangedHandler(object sender, StateChangedArgs args);
    /// <summary>
    /// Configuration page hosted in Windows Forms; UIControl is the control placed in the dialog.
    /// </summary>
    public interface IConfigurationPlugin
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        string Name { get; }

        /// <summary>
        /// Gets the UI control.
        /// </summary>
        /// <value>The UI control.</value>
        Control UIControl{ get; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        string Title { get; set; }

        /// <summary>
        /// Raised when the plug-in's state changes.
        /// </summary>
        event StateChangedHandler StateChanged;

        /// <summary>
        /// Set by the host before FillUI.
        /// </summary>
        IXInitializer Initializer { get;set; }

        /// <summary>
        /// Gets the initializables.
        /// </summary>
        /// <value>The initializables.</value>
        IEnumerable<IXInitializable> Initializables { get; }

        /// <summary>
        /// Fills UIControl from the current settings.
        /// </summary>
        void FillUI();

        /// <summary>
        /// Ends the page's use.
        /// </summary>
        void Close();

        /// <summary>
        /// Errors are reported through ErrorOccured instead of being thrown to the host.
        /// </summary>
        event EventHandler<ErrorOccuredArgs> ErrorOccured;

        /// <summary>
        /// Informational messages for the host to show.
        /// </summary>
        event EventHandler<MessageEventArgs> MessageRaised;
    }
}
