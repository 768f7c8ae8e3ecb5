using System;
using System.Collections.Generic;
using System.Drawing;
using ZalreTix.Client.UIAdapters.WinForms;
using ZalreTix.Client.PM;

namespace ZalreTix.Client.UIAdapters
{
    /// <summary>
    /// A interface representing the all nodes in the ZalreTix document interface
    /// </summary>
    public interface ISEItemNode : IDisposable, IUpdatable
    {
        /// <summary>
        /// the item node 's color
        /// </summary>
        Color ForeColor { get; }
        /// <summary>
        /// flag fort the font of the item. sometime doesn't need to be modified ( user or safe mode client)
        /// </summary>
        bool FontStyleIsChangeable { get;}
        /// <summary>
        /// item node font style
        /// </summary>
        FontStyle FontStyle { get; }
        /// <summary>
        /// the item node name
        /// </summary>
        string Name { get; }
        /// <summary>
        /// object description
        /// </summary>
        string Description { get; }
        /// <summary>
        /// flag for grouping
        /// </summary>
        bool UseListGrouping { get; }
        /// <summary>
        /// column infomation
        /// </summary>
        /// <param name="columnType"></param>
        /// <returns></returns>
        SEColumnProperty GetColumnProperty(SEColumnType columnType);
        /// <summary>
        /// grouping name
        /// </summary>
        string ListGroupName { get;}
        /// <summary>
        /// rename
        /// </summary>
        /// <param name="newName">default name</param>
        /// <returns>false if the new name is not suitable and don't like to edite</returns>
        bool Rename(String newName);

        /// <summary>
        /// column for the item
        /// </summary>
        IList<SEColumnType> Columns { get; }
        /// <summary>
        /// tooltips
        /// </summary>
        string ToolTipText { get; }
        /// <summary>
        /// unique key (id)
        /// </summary>
        string Key { get; }
        /// <summary>
        /// The flag for browsing the item, if set to true the subdirectory won't be shown in the document tree view
        /// </summary>
        bool Browsable { get; }
        /// <summary>
        /// bussness object
        /// </summary>
        PM.IPMObject PMObject { get; }
        /// <summary>
        /// the object's id
        /// </summary>
        Guid Id { get; }
        /// <summary>
        /// a flag whether the item is a folder
        /// </summary>
        bool IsFolder { get; }
        /// <summary>
        /// Execute a verb/command for the item
        /// </summary>
        /// <param name="verb">list of verbs</param>
        /// <param name="state">verb arguments</param>
        void ExecuteVerb(PMMenuVerb verb, IList<ISEItemNode> nodes, object state);
        /// <summary>
        /// support a "can do" attribute/function
        /// </summary>
        /// <param name="attribute">attribute to be proof</param>
        /// <returns>true if the attribute is true</returns>
        bool SupportAttribute(SEItemAttribute attribute);
        /// <summary>
        /// view properties
        /// </summary>
        /// <param name="viewName">the view name</param>
        /// <returns>properties for the view</returns>
        SEViewProperty GetViewProperties(ViewType viewName);

        /// <summary>
        /// Context menus for the given selected nodes.
        /// </summary>
        IList<PMMenu> GetContextMenus(IList<ISEItemNode> nodes);
        /// <summary>
        /// Menus shown when clicking on the view background rather than on an item.
        /// </summary>
        IList<PMMenu> GetBackGroundMenus();

        /// <summary>
        /// Colmunm value to display
        /// </summary>
        /// <param name="columnType">Colmunm Name</param>
        /// <returns>Value</returns>
        object GetColmunValue(SEColumnType columnType);
        /// <summary>
        /// Item icon infomation
        /// </summary>
        /// <param name="icon"></param>
        /// <param name="overlay"></param>
        void GetIconAndOverLay(IconArg icon, IconArg overlay);

        /// <summary>
        /// Children shown in the tree; force asks for a reload instead of cached children.
        /// </summary>
        IList<ISEItemNode> GetTreeChildren(bool force);
        /// <summary>
        /// Children shown in the list view; force asks for a reload instead of cached children.
        /// </summary>
        IList<ISEItemNode> GetListChildren(bool force);


        /// <summary>
        /// Deletes the given nodes; state carries caller arguments.
        /// </summary>
        void Delete(IList<ISEItemNode> nodes, object state);

        /// <summary>
        /// Opens the given nodes; state carries caller arguments.
        /// </summary>
        void Open(IList<ISEItemNode> nodes, object state);

        /// <summary>
        /// Drag and drop hooks called by the view for this node as a drop target.
        /// </summary>
        void DragOver(SEDragEventArgs args);

        void DragDrop(SEDragEventArgs args);

        void DragEnter(SEDragEventArgs args);

        /// <summary>
        /// Grouping types offered for the list view.
        /// </summary>
        IEnumerable<string> GetListGroupingTypes();

        /// <summary>
        /// Kind of node, used to tell node types apart.
        /// </summary>
        SEItemNodeType NodeType { get; }

        /// <summary>
        /// Hooks the node to the events it follows.
        /// </summary>
        void RegisterEvents();
    }

    
}
