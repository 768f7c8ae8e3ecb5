using System;
using ZalreTix.Client;
using System.Drawing;
using ZalreTix.Client.PM;

namespace ZalreTix.Client.UIAdapters
{
    /// <summary>
    ///     Describe a view that should be loaded ; Inform of what ItemNode and the view to load
    /// </summary>
    public class SEViewProperty : IEquatable<SEViewProperty>
    {
        #region SEViews defintions

        /// <summary>
        ///     Back view
        /// </summary>
        public static SEViewProperty Back
        {
            // Each read builds a new marker with no view type, item node or title; only IsBack is
            // set.
            get { return new SEViewProperty() { isBack = true }; }
        }

        private bool refreshAllwaysTitle = false;

        private bool isNext = false;
        public bool ForceReload
        {
            get { return forceReload; }
            set { forceReload = value; }
        }

        private bool forceReload = false;

        /// <summary>
        ///     Next view
        /// </summary>
        public static SEViewProperty Next
        {
            // Each read builds a new marker like Back, carrying only IsNext.
            get { return new SEViewProperty() { isNext = true }; }
        }
        public bool IsNext
        {
            get { return isNext; }
        }

        /// <summary>
        /// Gets a value indicating whether [refresh allways title].
        /// </summary>
        /// <value><c>true</c> if [refresh allways title]; otherwise, <c>false</c>.</value>
        public bool RefreshAllwaysTitle
        {
            get { return refreshAllwaysTitle; }
            set { refreshAllwaysTitle = value; }
        }
        #endregion
        private readonly ISEItemNode itemNode;
        private object objectState;
        private readonly string title;
        private readonly Image titleImage;
        private readonly ViewType viewName;

        /// <summary>
        /// Gets a value indicating whether this instance is back.
        /// </summary>
        /// <value><c>true</c> if this instance is back; otherwise, <c>false</c>.</value>
        public bool IsBack
        {
            get { return isBack; }
        }
        private bool isBack;
        private readonly Type viewType;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="viewType"></param>
        /// <param name="itemNode"></param>
        /// <param name="objectState"></param>
        /// <param name="title"></param>
        /// <param name="titleImage"></param>
        /// <param name="viewName"></param>
        public SEViewProperty(Type viewType, ISEItemNode itemNode, object objectState, string title, Image titleImage, ViewType viewName)
        {
            this.viewType = viewType;
            this.itemNode = itemNode;
            this.objectState = objectState;
            this.title = title;
            this.titleImage = titleImage;
            this.viewName = viewName;
            this.isBack = false;
        }

        /// <summary>
        /// Used only by the Back and Next markers, which leave every other field at its default.
        /// </summary>
        private SEViewProperty()
        { }

        /// <summary>
        ///     Get this view name
        /// </summary>
        public ViewType ViewName
        {
            get { return viewName; }
        }
        /// <summary>
        ///     Get the title Image
        /// </summary>
        public Image TitleImage
        {
            get { return titleImage; }
        }

        /// <summary>
        ///     Get the title
        /// </summary>
        public string Title
        {
            get { return title; }
        }

        /// <summary>
        ///     Get the view type
        /// </summary>
        public Type ViewType
        {
            get { return viewType; }
        }

        /// <summary>
        ///     Get the SE.Model
        /// </summary>
        public ISEItemNode ItemNode
        {
            get { return itemNode; }
        }

        /// <summary>
        /// Gets the PM object.
        /// </summary>
        /// <value>The PM object.</value>
        public IPMObject PMObject
        {
            // Back and Next markers have no item node, so this yields null for them.
            get { if (ItemNode == null) return null; else return ItemNode.PMObject; }
        }

        /// <summary>
        ///     Get or Set the object state
        /// </summary>
        public Object ObjectState
        {
            get { return objectState; }
            set { objectState = value; }
        }

        #region IEquatable<SEViewProperty> Members

        /// <summary>
        /// Two properties match when they hold the same item node reference and the same view type;
        /// title, image, state and view name are not compared. Back and Next markers have neither,
        /// so any two of them match each other.
        /// </summary>
        public bool Equals(SEViewProperty other)
        {
            if (other == null) return false;
            if (object.ReferenceEquals(this, other)) return true;
            if (this.ItemNode == other.ItemNode && this.ViewType == other.ViewType) return true;
            return false;
        }

        #endregion
    }
}
