using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.PeerService;

namespace Com.EltaNex.Common.UI
{
    /// <summary>
    /// A checkable list of peers or groups (shown by name, with an image and a tooltip each).
    /// Items not checkable keep their state: a click on them reports a read-only change.
    /// Items sort by their second tag (else their text).
    /// </summary>
    public class UsersListControl : UserControl
    {
        public event EventHandler<UserListItemCheckedArgs> ItemCheck;

        private readonly ListView listView;
        private readonly ImageList images;
        /// <summary>
        /// This list runs parallel to listView.Items, so the same index holds a row's object. Text
        /// lines hold null. Every change must update both lists.
        /// </summary>
        private readonly ArrayList items = new ArrayList();
        private bool enableChangesRaising = true;
        private bool settingState;
        private IPeerService peerService;
        private IGroupService groupService;

        public UsersListControl()
        {
            this.images = new ImageList();
            this.images.ColorDepth = ColorDepth.Depth32Bit;
            this.listView = new ListView();
            this.listView.Dock = DockStyle.Fill;
            this.listView.View = View.List;
            this.listView.CheckBoxes = true;
            this.listView.ShowItemToolTips = true;
            this.listView.SmallImageList = this.images;
            this.listView.ItemCheck += listView_ItemCheck;
            this.Controls.Add(this.listView);
        }

        public void Init(IPeerService peerService, IGroupService groupService)
        {
            this.peerService = peerService;
            this.groupService = groupService;
        }

        /// <summary>
        /// The objects shown, in display order.
        /// </summary>
        public IList Items
        {
            get { return this.items; }
        }

        public int Count
        {
            get { return this.items.Count; }
        }

        public IList<object> CheckedItems
        {
            get
            {
                List<object> list = new List<object>();
                // Checked text lines are left out because they have no object.
                for (int i = 0; i < this.listView.Items.Count; i++)
                    if (this.listView.Items[i].Checked && this.items[i] != null)
                        list.Add(this.items[i]);
                return list;
            }
        }

        /// <summary>
        /// False: check changes are not reported (while the list is filled).
        /// </summary>
        public bool EnableChangesRaising
        {
            get { return this.enableChangesRaising; }
            set { this.enableChangesRaising = value; }
        }

        /// <summary>
        /// Adds a peer or group at index (-1: at the end).
        /// </summary>
        public void AddObject(object obj, CheckState state, bool checkable, int index)
        {
            // Any other object is shown by Convert.ToString; a null object shows an empty name.
            string name = obj is IPeer ? ((IPeer)obj).Name : obj is IGroup ? ((IGroup)obj).Name : Convert.ToString(obj);
            this.Insert(obj, name, state, checkable, index);
        }

        /// <summary>
        /// Adds a line of text (no object).
        /// </summary>
        public void AddText(string text, CheckState state, bool checkable)
        {
            this.Insert(null, text, state, checkable, -1);
        }

        public void RemoveObjectAt(int index)
        {
            this.items.RemoveAt(index);
            this.listView.Items.RemoveAt(index);
        }

        public void Clear()
        {
            this.items.Clear();
            this.listView.Items.Clear();
        }

        public void SetItemCheckState(int index, CheckState state)
        {
            // The flag makes listView_ItemCheck ignore this change from code. The entry keeps the
            // full three-state value, and Indeterminate is shown as checked.
            this.settingState = true;
            try
            {
                this.listView.Items[index].Checked = state != CheckState.Unchecked;
                ((Entry)this.listView.Items[index].Tag).State = state;
            }
            finally
            {
                this.settingState = false;
            }
        }

        public CheckState GetItemCheckState(int index)
        {
            return ((Entry)this.listView.Items[index].Tag).State;
        }

        public void SetItemImage(int index, Image image)
        {
            // Keys grow with the image count, so the third image added is "img2". Each call adds a
            // new image, even for a row that already has one.
            string key = "img" + this.images.Images.Count;
            this.images.Images.Add(key, image);
            this.listView.Items[index].ImageKey = key;
        }

        public void SetItemTips(int index, string tips)
        {
            this.listView.Items[index].ToolTipText = tips;
        }

        public void SetSecondTag(int index, string tag)
        {
            ((Entry)this.listView.Items[index].Tag).SortKey = tag;
        }

        public void Sort()
        {
            this.Sort(null);
        }

        /// <summary>
        /// Sorts the rows by the comparer (of the shown rows), else by their second tag.
        /// </summary>
        public void Sort(IComparer comparer)
        {
            List<KeyValuePair<ListViewItem, object>> rows = new List<KeyValuePair<ListViewItem, object>>();
            // Each row is paired with its object so that both lists are reordered together.
            for (int i = 0; i < this.items.Count; i++)
                rows.Add(new KeyValuePair<ListViewItem, object>(this.listView.Items[i], this.items[i]));
            if (comparer != null)
                rows.Sort((a, b) => comparer.Compare(a.Key, b.Key));
            else
                rows.Sort((a, b) => string.Compare(SortKey(a.Key), SortKey(b.Key), StringComparison.CurrentCultureIgnoreCase));
            // The flag keeps the re-added checked rows from being handled as check changes.
            this.settingState = true;
            try
            {
                this.listView.BeginUpdate();
                this.listView.Items.Clear();
                this.items.Clear();
                foreach (KeyValuePair<ListViewItem, object> row in rows)
                {
                    this.listView.Items.Add(row.Key);
                    this.items.Add(row.Value);
                }
                this.listView.EndUpdate();
            }
            finally
            {
                this.settingState = false;
            }
        }

        private static string SortKey(ListViewItem item)
        {
            Entry entry = (Entry)item.Tag;
            return entry.SortKey ?? item.Text;
        }

        private void Insert(object obj, string text, CheckState state, bool checkable, int index)
        {
            ListViewItem item = new ListViewItem(text);
            item.Tag = new Entry { State = state, Checkable = checkable };
            if (!checkable) item.ForeColor = SystemColors.GrayText;
            this.settingState = true;
            try
            {
                item.Checked = state != CheckState.Unchecked;
                // An index that is negative or past the end appends. With 3 items, index 10 adds
                // at position 3.
                if (index < 0 || index >= this.items.Count)
                {
                    this.items.Add(obj);
                    this.listView.Items.Add(item);
                }
                else
                {
                    this.items.Insert(index, obj);
                    this.listView.Items.Insert(index, item);
                }
            }
            finally
            {
                this.settingState = false;
            }
        }

        private void listView_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // Changes made by this control from code are neither stored nor reported.
            if (this.settingState) return;
            Entry entry = (Entry)this.listView.Items[e.Index].Tag;
            // A row that is not checkable keeps its box as it was; the click is still reported,
            // marked read-only, with the unchanged value.
            if (!entry.Checkable)
                e.NewValue = e.CurrentValue;
            else
                entry.State = e.NewValue;
            if (this.enableChangesRaising && this.ItemCheck != null)
                this.ItemCheck(this, new UserListItemCheckedArgs(entry.Checkable ? e.NewValue : e.CurrentValue, e.Index,
                    this.listView.Items[e.Index].ToolTipText, !entry.Checkable, this.items[e.Index] as IFSChangable));
        }

        /// <summary>
        /// Orders rows by their image (column 1: the peer's role), then by their second tag.
        /// </summary>
        public class RowIconComparer : IComparer
        {
            private readonly SortOrder order;
            private readonly int column;

            public RowIconComparer(SortOrder order, int column)
            {
                this.order = order;
                this.column = column;
            }

            public int Compare(object x, object y)
            {
                ListViewItem a = (ListViewItem)x, b = (ListViewItem)y;
                // The image key is compared, ordinally, only when column 1 is sorted. Ties, and
                // any other column, fall back to the second tag or the text.
                int result = this.column == 1 ? string.CompareOrdinal(a.ImageKey, b.ImageKey) : 0;
                if (result == 0)
                    result = string.Compare(SortKey(a), SortKey(b), StringComparison.CurrentCultureIgnoreCase);
                // Descending reverses the whole result, tie-break included.
                return this.order == SortOrder.Descending ? -result : result;
            }
        }

        private class Entry
        {
            /// <summary>
            /// This keeps Indeterminate, which the list view's own check box cannot hold.
            /// </summary>
            public CheckState State;
            public bool Checkable;
            public string SortKey;
        }
    }
}
