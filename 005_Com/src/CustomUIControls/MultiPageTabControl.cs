/*
 * Extends TabControl so that the ITabPane controls on a page are loaded only while that page is
 * selected, and so the tab strip can be hidden. tab_idx remembers the page last loaded. On each
 * selection change the panes on that page are unloaded and TabUnloaded is raised, then the panes
 * of the new page are loaded. Setting SelectedIndex from another thread is passed to the UI
 * thread, and re-selecting the current page runs the load again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Applications.Panes;

namespace CustomUIControls
{
    public class MultiPageTabControl : TabControl
    {
        private bool simpleMode = false;

        private bool simpleModeInDesign = false;

        [DefaultValue(false)]
        public bool SimpleMode
        {
            get
            {
                return simpleMode;
            }
            set
            {
                // RecreateHandle runs only on an actual change, whereas SimpleModeInDesign
                // recreates the handle on every assignment.
                if (simpleMode == value)
                    return;
                simpleMode = value;
                RecreateHandle();
            }
        }
        
        [DefaultValue(false)]
        public bool SimpleModeInDesign
        {
            get
            {
                return simpleModeInDesign;
            }
            set
            {
                simpleModeInDesign = value;
                RecreateHandle();
            }
        }

        public override Rectangle DisplayRectangle
        {
            get
            {
                // In simple mode the page area covers the whole control, leaving no room for tabs;
                // in the designer this applies only when SimpleModeInDesign is also set.
                if (simpleMode && (!DesignMode || simpleModeInDesign))
                {
                    return new Rectangle(0, 0, this.Width, this.Height);
                }
                return base.DisplayRectangle;
            }
        }

        private int tab_idx = -1;
        
        public int SelectedIndex
        {
            get
            {
                return base.SelectedIndex;
            }
            set
            {
                if (this.InvokeRequired)
                {
                    // Off the UI thread the assignment is queued with BeginInvoke, and the setter
                    // returns before it takes effect.
                    this.BeginInvoke(new MethodInvoker(delegate { SelectedIndex = value; }));
                    return;
                }

                if (base.SelectedIndex != value)
                {
                    base.SelectedIndex = value;
                    return;
                }

                // Nothing has been loaded yet, or the loaded page is gone, so re-selecting the
                // same index has nothing to refresh.
                if (tab_idx < 0 || tab_idx >= TabPages.Count) return;

                bool is_panetab = false;

                foreach (Control c in TabPages[tab_idx].Controls)
                    if (c is ITabPane)
                    {
                        is_panetab = true;
                        break;
                    }

                // Re-selecting the loaded page raises the change again only when the page holds an
                // ITabPane, so its panes get LoadPane once more without being unloaded.
                if (is_panetab)
                    OnSelectedIndexChanged(EventArgs.Empty);
            }
        }

        protected override void  OnSelectedIndexChanged(EventArgs e)
        {
 	        // The base call comes first, so SelectedIndexChanged subscribers run before the
 	        // previous page's panes are unloaded.
 	        base.OnSelectedIndexChanged(e);

            if (tab_idx != SelectedIndex && tab_idx >= 0 && tab_idx < TabPages.Count)
                foreach (Control c in TabPages[tab_idx].Controls)
                    if (c is ITabPane)
                    {
                        ((ITabPane)c).UnLoadPane();

                        // TabUnloaded fires once per unloaded pane with the old index. Moving from
                        // page 0 to page 2 unloads page 0's panes, raises Tab 0, then loads page
                        // 2's panes.
                        if (TabUnloaded != null) TabUnloaded(this, new TabEventArgs(tab_idx));
                    }

            tab_idx = SelectedIndex;

            if (tab_idx >= 0 && tab_idx < TabPages.Count)
                foreach (Control c in TabPages[tab_idx].Controls)
                    if (c is ITabPane)
                        ((ITabPane)c).LoadPane();
        }
        
        public event EventHandler<TabEventArgs> TabUnloaded;
    
        public MultiPageTabControl()
        {
            
        }
    }
    
    public class TabEventArgs : EventArgs
    {
        public readonly int Tab;
        
        public TabEventArgs(int index)
        {
            Tab = index;
        }
    }
}
