/*
 * Abstract base for project-manager objects, where subclasses supply identity, names, menus,
 * icons, attributes and disposal, and this class adds shared defaults. Refresh requests and view
 * loads are not handled locally but forwarded to PMZalreTix.Root with this object as the source.
 * The Reload event is held in a private delegate that subclasses raise through OnReload. CanDelete
 * and IsLocked come from the subclass's SupportAttribute answers.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters;

namespace ZalreTix.Client.PM
{
    public abstract class PMObject : IPMObject, IDisposable
    {
        /// <summary>
        /// Backing delegate for Reload; only OnReload invokes it, so outside code can subscribe but
        /// not raise it.
        /// </summary>
        private event EventHandler _reload;
        private IUpdatable _itemNode;
        private object _tag;

        public abstract Guid GroupId { get; }
        public abstract String FullPath { get; }
        public abstract Boolean IsFolder { get; }
        public abstract Guid ParentId { get; }
        public abstract Boolean Rename(String newName);
        public abstract Boolean IsDeleted { get; }

        public abstract IEnumerable<String> GetListGroupingTypes();

        public abstract String Description { get; }
        public abstract ZalreTix.Remote.Dto.IXObject Object { get; }
        public abstract Boolean SupportAttribute(SEItemAttribute attribute);

        /// <summary>
        /// Stored for callers; nothing in this class reads it.
        /// </summary>
        public IUpdatable ItemNode { get { return _itemNode; } set { _itemNode = value; } }
        public object Tag { get { return _tag; } set { _tag = value; } }

        public abstract String Name { get; }
        public abstract String RealName { get; }

        #region IMenuObject 成员区

        public abstract void ExecuteVerb(PMMenuVerb verb, IList<IPMObject> nodes, object state);

        public abstract IList<PMMenu> GetContextMenus(IList<IPMObject> objects);

        #endregion IMenuObject 成员区

        #region IViewObject 成员区

        public abstract PMIconInfo IconInfo { get; }

        public abstract String InfoTip { get; }

        #endregion IViewObject 成员区

        #region IPMObject 成员区

        public abstract Guid Id { get; }

        public abstract String ListGroupName { get; }

        public event EventHandler Reload
        {
            // Synchronized locks on this instance, so concurrent subscribe and unsubscribe calls
            // cannot overwrite each other's combined delegate.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                _reload += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                _reload -= value;
            }
        }

        protected void OnReload()
        {
            // With no subscribers the field is null, and the call is skipped instead of throwing.
            if (_reload != null)
                _reload(this, EventArgs.Empty);
        }

        public virtual int MaximumNameSize
        {
            // Default limit of 255 characters; subclasses may override it.
            get { return 255; }
        }

        /// <summary>
        /// Built from the runtime type's full name, an underscore and the Id in Guid default
        /// format, so equal Ids under different subclasses still give distinct keys.
        /// </summary>
        public virtual string Key
        { get { return GetType() + "_" + Id.ToString(); } }

        /// <summary>
        /// 按照指定的方式刷新界面视图
        /// </summary>
        /// <param name="style">刷新样式</param>
        public virtual void Update(PMObjectUpdateStyle style)
        {
            // The root receives this object and the style and performs the refresh.
            ZalreTix.Client.PM.PMZalreTix.Root.OnPMChanged(this, style);
        }

        /// <summary>
        /// 装入界面视图
        /// </summary>
        /// <param name="viewType">界面视图类型</param>
        protected void OnLoadView(ViewType viewType)
        { ZalreTix.Client.PM.PMZalreTix.Root.OnPMLoadView(new PMLoadViewArgs(viewType, this)); }

        #endregion IPMObject 成员区

        #region IUIObject 成员区

        public virtual Color ForeColor { get { return Color.Black; } }

        public virtual FontStyle FontStyle { get { return FontStyle.Regular; } }

        public virtual Boolean FontStyleIsChangeable { get { return false; } }

        public virtual Boolean UseListGrouping { get { return false; } }

        public virtual IList<PMMenu> GetDynamicMenus(IList<IPMObject> objects)
        {
            // By default the dynamic menus are exactly the context menus; override to offer
            // different ones.
            return GetContextMenus(objects);
        }

        public virtual Boolean CanDelete
        {
            // Delegates to SupportAttribute, so subclasses control deletability through attributes
            // rather than overriding this property.
            get { return SupportAttribute(SEItemAttribute.CanDelete); }
        }

        public virtual Boolean IsLocked
        {
            get { return SupportAttribute(SEItemAttribute.ItemLocked); }
        }

        public virtual Boolean Browsable { get { return false; } }

        #endregion IUIObject 成员区

        #region IDisposable 成员区

        /// <summary>
        /// Abstract, so each subclass decides what to release.
        /// </summary>
        public abstract void Dispose();

        #endregion IDisposable 成员区
    }
}
