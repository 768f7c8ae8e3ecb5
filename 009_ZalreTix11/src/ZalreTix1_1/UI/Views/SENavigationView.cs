/*
 * Wraps one docked list view as an item view that shows the children of a folder node, and passes
 * the list's load and dynamic-menu events on to the base view's handlers. UpdateView fills the
 * list from the current folder, sets the title from Properties and reselects the node stored in
 * Properties.ObjectState. AddItem, RemoveItem, SelectItems and FindItems all find their rows
 * through FindBags by node type and id. The handlers attached in the constructor are detached when
 * the control is disposed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.UI;

namespace ZalreTix1_1.UI.Views
{
    public partial class SENavigationView : UIItemView
    {
        public SENavigationView()
        {
            // InitializeComponent must run first so that uiListView1 exists before handlers are
            // attached to it.
            this.InitializeComponent();
            uiListView1.LoadView += uiListView1_LoadView;
            uiListView1.LoadDynamicMenus += uiListView1_LoadDynamicMenus;
            uiListView1.RegisterDataObject(new DataObjectProvider());
            // The Disposed handler removes the two event subscriptions made just above.
            this.Disposed += new EventHandler(SENavigationView_Disposed);
        }

        public bool FullRowSelect
        {
            get { return uiListView1.FullRowSelect; }
            set { uiListView1.FullRowSelect = value; }
        }

        public IList<ListViewItem> Items
        {
            get
            {
                // Builds a new list on each read and keeps only rows whose Tag is a
                // ListViewNodeBag, so rows with any other tag or no tag are left out; changing the
                // returned list does not change the control.
                List<ListViewItem> list = new List<ListViewItem>();
                foreach (ListViewItem item in uiListView1.ListView.Items)
                {
                    if (item.Tag is ListViewNodeBag)
                        list.Add(item);
                }
                return list;
            }
        }

        public bool CheckBoxes
        {
            get { return uiListView1.CheckBoxes; }
            set { uiListView1.CheckBoxes = value; }
        }

        private void SENavigationView_Disposed(object sender, EventArgs e)
        {
            // Detaches exactly the handlers attached in the constructor.
            uiListView1.LoadView -= uiListView1_LoadView;
            uiListView1.LoadDynamicMenus -= uiListView1_LoadDynamicMenus;
        }
     private void uiListView1_LoadDynamicMenus(object sender, ItemSelectedEventArgs e)
        {
            base.OnLoadDynamicMenus(e);
        }

      /// <summary>
        /// Procédure appelée les noeud du view doivent être charger
        /// </summary>
        private void uiListView1_LoadView(object sender, LoadViewEventArgs e)
        {
            base.OnLoadView(e);
        }

        /// <summary>
        /// Demander au view de se mettra à jour
        /// </summary>
        /// <param name="force"> mettre à jour même si le view ne déclare pas updated</param>
        public override void UpdateView(bool force)
        {
            // Only a folder node is shown; for any other node or null, the method does nothing.
            UIItemFolder folder = this.ItemNode as UIItemFolder;
            if (folder != null)
            {
                this.SetDynamicMenus();
                // The image is cleared first so that, when Properties is null, no image from an
                // earlier folder stays.
                uiListView1.TitleImage = null;
                if (Properties != null)
                {
                    uiListView1.Title = this.Properties.Title;
                    uiListView1.TitleImage = this.Properties.TitleImage;
                }
                else
                    uiListView1.Title = string.Empty;

                // The selection below runs after Init, so the rows it selects are already present.
                uiListView1.Init(folder, force);
                // ObjectState is used only when it is a UIItemNode; its type and id pick the rows
                // to select.
                UIItemNode itemNode = this.Properties != null ? this.Properties.ObjectState as UIItemNode : null;
                if (itemNode != null)
                   this.SelectItems(itemNode.NodeType, itemNode.Id);
            
            }
        }
        public bool Populated
        {
            get { return uiListView1.Populated; }
            set { uiListView1.Populated = value; }
        }


        /// <summary>
        /// Ajouter un item au view
        /// </summary>
        /// <param name="itemNode">Le noeud à ajouter</param>
        public override void AddItem(UIItemNode itemNode)
        {
            UIItemFolder folder = this.ItemNode as UIItemFolder;
            if (folder != null)
            {
                // Nodes that the folder does not accept as children are ignored.
                if (folder.IsValidChild(itemNode))
                    uiListView1.AddItemNode(itemNode);
            }
        }


        /// <summary>
        /// Retirer un item du view
        /// </summary>
        /// <param name="itemNode">Le noeud à retirer</param>
        public override void RemoveItem(UIItemNode itemNode)
        {
            // When called off the UI thread, the method queues itself with BeginInvoke and returns
            // at once, so the removal happens later on the UI thread.
            if (uiListView1.InvokeRequired)
                uiListView1.BeginInvoke((MethodInvoker)delegate { this.RemoveItem(itemNode); });
            else
            {
                // Several rows can match one type and id, and each of them is removed; a null
                // result means there is nothing to remove.
                IList<ListViewNodeBag> keyValuePairs = uiListView1.FindBags(itemNode.NodeType, itemNode.Id);
                if (keyValuePairs != null)
                {
                    foreach (ListViewNodeBag keyValuePair in keyValuePairs)
                    {
                        keyValuePair.ListViewNode.Remove();
                    }
                }
            }
        }

        public void SelectItems(NodeType type, Guid id)
        {
            // Selects every row that matches; other rows keep their current selection state.
            IList<ListViewNodeBag> keyValuePairs = uiListView1.FindBags(type, id);
            if (keyValuePairs != null)
            {
                foreach (ListViewNodeBag keyValuePair in keyValuePairs)
                {
                    keyValuePair.ListViewNode.Selected = true;
                }
            }
        }

        public override IEnumerable<UIItemNode> FindItems(NodeType nodeType, Guid id)
        {
            // As an iterator, FindBags runs only when enumeration starts; bags with no ItemNode
            // are skipped, so the result may be empty.
            IList<ListViewNodeBag> keyValuePairs = uiListView1.FindBags(nodeType, id);
            if (keyValuePairs != null)
            {
                foreach (ListViewNodeBag keyValuePair in keyValuePairs)
                {
                    if (keyValuePair.ItemNode != null)
                        yield return keyValuePair.ItemNode;
                }
            }
        }
    }
} 
