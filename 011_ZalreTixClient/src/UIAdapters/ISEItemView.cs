using System;
using System.Drawing;
using ZalreTix.Remote.Dto;
using System.Windows.Forms;
using Com.EltaNex.Common.ToolBox;
using ZalreTix.Client.PM.BackGround;
using System.Windows.Forms.Design;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using ZalreTix.Remote;
using ZalreTix.Client.PM.Task;
using ZalreTix.Client.UIAdapters.WinForms;
using ZalreTix.Client.PM;
using ZalreTix.Client.Commands;

namespace ZalreTix.Client.UIAdapters
{
    /// <summary>
    /// A interface for the all views in the ZalreTix interface
    /// </summary>
    public interface ISEItemView : IDisposable
    {
        /// <summary>
        /// add Item node 
        /// </summary>
        /// <param name="itemNode"></param>
        void AddItemNode(ISEItemNode itemNode);
        /// <summary>
        /// Delete the bussness object by its object
        /// </summary>
        /// <param name="pmObject"></param>
        void Delete(PM.IPMObject pmObject);
        /// <summary>
        /// Update the item
        /// </summary>
        /// <param name="itemNode"></param>
        void Update(ISEItemNode itemNode);
        
        /// <summary>
        /// View unique name
        /// </summary>
        ViewType ViewName { get; }

        /// <summary>
        /// Request clear all dynamic menus
        /// </summary>
        event EventHandler ClearDynamicsMenus;

        /// <summary>
        /// Load items in the specified view
        /// </summary>
        event EventHandler<LoadViewEventArgs> LoadView;

        /// <summary>
        /// Update view when the selected item in tree view changed
        /// </summary>
        event EventHandler<SelectTreeItemArgs> SelectTreeItem;

        /// <summary>
        /// Raised when a root item of the tree is selected.
        /// </summary>
        event EventHandler<SelectRootTreeItemArgs> SelectRootTreeItem;

        /// <summary>
        /// Update dynamic menus when the selected item changed
        /// </summary>
        event EventHandler<SEItemSelectedEventArgs> LoadDynamicMenus;

        /// <summary>
        /// Update Current of header view ( new item count )
        /// </summary>
        event EventHandler UpdateViewHeader;

        /// <summary>
        ///The view's properties
        /// </summary>
        SEViewProperty Properties { get; set; }
        
        /// <summary>
        /// The item node relative to a view
        /// </summary>
        ISEItemNode ItemNode { get; }
        /// <summary>
        /// Update the view. Clear the cache and reload the items, unless the reload method is shield
        /// </summary>
        /// <param name="force">if true and the item node is a root , the remote object will be updated</param>
        void UpdateView(bool force);

        /// <summary>
        /// client prompt to ask user for feedback
        /// </summary>
        PromptFactory Prompt { set; }

        /// <summary>
        /// Un load a view
        /// </summary>
        void UnLoadView();

        /// <summary>
        /// History feature
        /// </summary>
        /// <returns></returns>
        bool Back();
        /// <summary>
        /// History feature
        /// </summary>
        /// <returns></returns>
        bool Next();
    }

    /// <summary>
    /// UI interface to notify task events
    /// </summary>
    public interface INotifier
    {
        /// <summary>
        /// Notify user an event happen
        /// </summary>
        /// <param name="_title">title header</param>
        /// <param name="_content">content</param>
        /// <param name="_contentArgs">content parameters</param>
        void Notify(string _title, string _content, params object[] _contentArgs);
    }

    /// <summary>
    /// Interface for item updating
    /// </summary>
    public interface IUpdatable
    {
        /// <summary>
        /// Refreshes the item from its current state.
        /// </summary>
        void Update();
    }

    /// <summary>
    /// Enum for column format in list view
    /// </summary>
    public enum SEColumnFormat
    {
        /// <summary>
        /// String
        /// </summary>
        StringFormat,
        /// <summary>
        /// Numeric
        /// </summary>
        NumericFormat,
        /// <summary>
        /// Date
        /// </summary>
        DateFormat,
        /// <summary>
        /// File Size
        /// </summary>
        FileSize
    }

}
