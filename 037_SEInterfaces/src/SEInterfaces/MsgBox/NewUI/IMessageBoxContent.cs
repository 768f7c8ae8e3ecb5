using System.Collections.Generic;
using System.Windows.Forms;
using System.Resources;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace SEInterfaces.MsgBox.NewUI {
    /// <summary>
    /// Buttons are added through AddButton and AddDetailButton, and DoLayout then arranges them;
    /// ClickResult holds the value given for the button that was clicked.
    /// </summary>
    public interface IMessageBoxContent {
        /// <summary>
        /// Gets the control which represents the content of the message box.
        /// </summary>
        /// <value>The control.</value>
        Control Control { get; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        string Title { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        string Message { get; set; }

        /// <summary>
        /// Sets the message icon.
        /// </summary>
        /// <value>The message icon.</value>
        MessageBoxIcon MessageIcon { set; }

        /// <summary>
        /// Gets the click result.
        /// </summary>
        /// <value>The click result.</value>
        object ClickResult { get; }

        /// <summary>
        /// Starts the flash.
        /// </summary>
        void StartFlash();

        /// <summary>
        /// Adds the button.
        /// </summary>
        /// <param name="textKey">The text key.</param>
        /// <param name="clickResult">The click result.</param>
        /// <returns></returns>
        Button AddButton(string textKey, object clickResult);

        /// <summary>
        /// Adds the detail button.
        /// </summary>
        /// <param name="textKey">The text key.</param>
        /// <param name="details">The details.</param>
        /// <returns></returns>
        Button AddDetailButton(string textKey, IList<string> details);

        /// <summary>
        /// Tells the current instance do the final layout of its buttons and controls.
        /// </summary>
        void DoLayout();
    }
}
