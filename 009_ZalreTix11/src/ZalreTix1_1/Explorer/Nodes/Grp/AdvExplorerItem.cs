using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Drawing;
using Com.EltaNex.Common.UI.NextUI;

using ZalreTix1_1.Explorer.Nodes.Grp;

namespace ZalreTix1_1.Explorer.Nodes.Grp
{
	/// <summary>
    /// This class is the next generation computed ListViewItem
    /// </summary>
    public class AdvExplorerItem : IDisposable
    {
        /// <summary>
        /// One static image list is shared by every instance, so icons added by one item are reused
        /// by the others.
        /// </summary>
        private static readonly ImageList imageList;
        private readonly UIItemNode m_itemNode;
    
        #region construction
        static AdvExplorerItem()
        {
            imageList = new ImageList();
            // 16x16 at 32-bit depth keeps alpha for small list icons.
            imageList.ImageSize = new Size(16, 16);
            imageList.ColorDepth = ColorDepth.Depth32Bit;
            imageList.TransparentColor = Color.Transparent;
        }

        /// <summary>
        /// The simple constructor. As this object is not used for its lparam, it can be identified thanks to the UIItemNode reference
        /// </summary>
        /// <param name="itemNode">the concerned item node</param>
        public AdvExplorerItem(UIItemNode itemNode)
        {
            m_itemNode = itemNode;
            // The node's refresh is forwarded to this item's Refresh subscribers; Dispose detaches
            // it again.
            m_itemNode.Refresh += new EventHandler<EventArgs>(m_itemNode_Refresh);
        }

        void m_itemNode_Refresh(object sender, EventArgs e)
        {
            if (ea != null)
                ea(sender, e);
        }

        #endregion construction

        #region properties
        
        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        object tag = null;
        EventHandler ea;

        /// <summary>
        /// Synchronized accessors lock the instance while subscribing or unsubscribing.
        /// </summary>
        public event EventHandler Refresh
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { ea += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { ea -= value; }
        }

        /// <summary>
        /// Gets the item node reference
        /// </summary>
        public UIItemNode ItemNode
        {
            get { return m_itemNode; }
        }
        /// <summary>
        /// Gets the parent item node
        /// </summary>
        public AdvExplorerItem Parent
        {
            // Builds a new wrapper on every call, which also subscribes to the parent node's
            // Refresh; callers should dispose it.
            get { return new AdvExplorerItem(m_itemNode.Parent); }
        }
        /// <summary>
        /// Gets the object name column
        /// </summary>
        public string Name
        {
            get {
                return Com.EltaNex.Common.UI.NextUI.UIColumn.GetColumnText(Com.EltaNex.Common.UI.NextUI.UIColumn.GetRegisterColumn(Com.EltaNex.Common.UI.NextUI.UIColumnType.Name), m_itemNode);
            }
        }
        /// <summary>
        /// Gets the size in bytes of the object
        /// </summary>
        public string Size
        {
            get {
                return Com.EltaNex.Common.UI.NextUI.UIColumn.GetColumnText(Com.EltaNex.Common.UI.NextUI.UIColumn.GetRegisterColumn(Com.EltaNex.Common.UI.NextUI.UIColumnType.Size), m_itemNode);
            }
        }
        /// <summary>
        /// Gets the version of the object
        /// </summary>
        public string Version
        {
            get {
                return Com.EltaNex.Common.UI.NextUI.UIColumn.GetColumnText(Com.EltaNex.Common.UI.NextUI.UIColumn.GetRegisterColumn(Com.EltaNex.Common.UI.NextUI.UIColumnType.Version), m_itemNode);
            }
        }
        /// <summary>
        /// Gets the update date of the object
        /// </summary>
        public string UpdateDate
        {
            get {
                return Com.EltaNex.Common.UI.NextUI.UIColumn.GetColumnText(Com.EltaNex.Common.UI.NextUI.UIColumn.GetRegisterColumn(Com.EltaNex.Common.UI.NextUI.UIColumnType.UpdateDate), m_itemNode);
            }
        }

        public string From
        {
            get {
                return Com.EltaNex.Common.UI.NextUI.UIColumn.GetColumnText(Com.EltaNex.Common.UI.NextUI.UIColumn.GetRegisterColumn(Com.EltaNex.Common.UI.NextUI.UIColumnType.OriginPeer), m_itemNode);
            }
        }

        /// <summary>
        /// Gets the real path of the object
        /// </summary>
        public string SEPath
        {
            get {
                return Com.EltaNex.Common.UI.NextUI.UIColumn.GetColumnText(Com.EltaNex.Common.UI.NextUI.UIColumn.GetRegisterColumn(Com.EltaNex.Common.UI.NextUI.UIColumnType.SourcePath), m_itemNode);
            }
        }

        /// <summary>
        /// Gets the icon of the object
        /// </summary>
        public Image Icon
        {
            get
            {
                GetIconArgs icon = new GetIconArgs();
                GetIconArgs overlay = new GetIconArgs(string.Empty);
                m_itemNode.GetIcon(icon, overlay);
                // Rebuilds the image only when the icon or overlay args differ from the last call;
                // an unchanged result returns the cached image.
                if (icon != m_picon || overlay != m_pargs)
                {
                    string img = ImageListHelper.AddIcon(icon, imageList);
                    string img2 = ImageListHelper.AddIcon(overlay, imageList);
                    
                    ImageListHelper.AddIcon(icon, imageList);
                    ImageListHelper.AddIcon(overlay, imageList);

                    // add overlay if exists
                    if (!string.IsNullOrEmpty(img2))
                    {
                        // The overlay is applied to the base image key, and the returned combined
                        // key is used for the lookup.
                        string tmp = img;
                        img = ImageListHelper.SetOverlay(img, img2, imageList);
                        ImageListHelper.SetOverlay(tmp, img2, imageList);
                    }
                    // If no image key comes back, the last image is kept, or null on the first
                    // call.
                    if (!string.IsNullOrEmpty(img))
                    {
                        m_icon = imageList.Images[img];
                    }
                    m_picon = icon;
                    m_pargs = overlay;
                }
                return m_icon;
            }
        }
        Image m_icon = null;
        GetIconArgs m_pargs = null;
        GetIconArgs m_picon = null; // associated with m_icon
    #endregion properties


        #region IDisposable Members

        /// <summary>
        /// If this object is disposed, the item node reference is checked for deleting.
        /// </summary>
        public void Dispose()
        {
            if (m_itemNode != null)
            {
                // Removing a new delegate works because delegate equality compares target and
                // method.
                m_itemNode.Refresh -= new EventHandler<EventArgs>(m_itemNode_Refresh);
                m_itemNode.TryDispose();
            }
        }

        #endregion
    }
}
