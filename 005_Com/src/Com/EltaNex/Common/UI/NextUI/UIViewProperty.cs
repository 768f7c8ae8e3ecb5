using System;
using System.Drawing;

namespace Com.EltaNex.Common.UI.NextUI
{
    /// <summary>
    /// Describes the view a node asks for in the right pane: the view's type, the node it shows,
    /// a free state object, its title and title image, and the view's name.
    /// </summary>
    public class UIViewProperty
    {
        private readonly Type viewType;
        private readonly UIItemNode itemNode;
        private object objectState;
        private readonly string title;
        private readonly Image titleImage;
        private readonly string viewName;

        public UIViewProperty(Type viewType, UIItemNode itemNode, object objectState, string title, Image titleImage, string viewName)
        {
            this.viewType = viewType;
            this.itemNode = itemNode;
            this.objectState = objectState;
            this.title = title;
            this.titleImage = titleImage;
            this.viewName = viewName;
        }

        public UIViewProperty(Type viewType, UIItemNode itemNode, object objectState, string title, string viewName)
            : this(viewType, itemNode, objectState, title, null, viewName)
        { }

        public Type ViewType
        {
            get { return this.viewType; }
        }

        public UIItemNode ItemNode
        {
            get { return this.itemNode; }
        }

        public object ObjectState
        {
            get { return this.objectState; }
            set { this.objectState = value; }
        }

        public string Title
        {
            get { return this.title; }
        }

        public Image TitleImage
        {
            get { return this.titleImage; }
        }

        public string ViewName
        {
            get { return this.viewName; }
        }
    }
}
