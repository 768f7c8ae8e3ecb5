/*
 * Event data naming the view to load and the object it shows. Both are set once in the constructor
 * and are read-only after that.
 */
using System;
using ZalreTix.Client.UIAdapters;


namespace ZalreTix.Client.PM
{
    public class PMLoadViewArgs : EventArgs
    {
        private readonly IPMObject pmObject;
        /// <summary>
        /// View type to open, such as the group panel or checked-out files view that PMGroupContent
        /// requests.
        /// </summary>
        private readonly ViewType viewName;

        /// <summary>
        /// 构造器
        /// </summary>
        public PMLoadViewArgs(ViewType viewName, IPMObject pmObject)
        {
            this.viewName = viewName;
            this.pmObject = pmObject;
        }

        public IPMObject PMObject
        {
            get { return pmObject; }
        }

        /// <summary>
        /// 選擇節點常作為視圖對象儲存
        /// be keeped as selectedNode's viewObject
        /// </summary>
        public ViewType ViewName
        {
            get { return viewName; }
        }
	}
}
