using System.Collections.Generic;
using Com.EltaNex.Common.ToolBox;
using System.Windows.Forms;
namespace Com.EltaNex.Common.Configuration
{
    /// <summary>
    /// This Interface give some methods to create a plugin for config standardized design
    /// </summary>
    public interface IConfigurationPlugin
    {
        /// <summary>
        /// List of the IInitializables managed by the plugin
        /// </summary>
        IEnumerable<IInitializable> Initializables { get;}

        /// <summary>
        /// The User interface part to plug
        /// </summary>
        Control UIControl { get;}

        /// <summary>
        /// Title of the form
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Unique name of the plugin
        /// </summary>
        string Name { get;}

        /// <summary>
        /// Event to manage the Form close button
        /// </summary>
        event StateChangedHandler StateChanged;

        /// <summary>
        /// This method is used to fill the content of the User interface 
        /// </summary>
        void FillUI();
    
        /// <summary>
        /// This method is called when the form is closed
        /// </summary>
        void Close();
    }
}
