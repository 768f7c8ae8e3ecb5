/*
 * Hosts item views in a tab control, keeping at most two alive, and tracks back and forward
 * history of the view properties they show. Load is the entry point: it settles back or next
 * requests against the history stacks. It then either reuses the tab whose view shows the same
 * item node and view type, or creates a view by reflection after closing the first tab if the
 * limit is reached. Every hosted view is found by the control name "control", which Update,
 * Delete, AddItemNode and ViewExist2 rely on. Events raised by views are re-raised with the
 * manager as sender, and entries queued by RemoveFromHistory are dropped from history only when
 * DeleteObsoleteProperties next runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Com.EltaNex.Common.ToolBox;
using ZalreTix.Client.Commands;
using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Client.UIAdapters.WinForms;

namespace ZalreTix.Explorer
{
	public class ViewManager : IDisposable
	{
		#region fields

		/// <summary>
		/// When the tab count reaches this, Load closes the first tab before adding one, so the
		/// count never goes above two.
		/// </summary>
		const int MaxViews = 2;
		const int HISTORY_DEPTH = 10;

		readonly ICustomPanel customPanel;
		readonly TabControl tabControl;
		/// <summary>
		/// The top of previous is the property of the view currently shown; next holds properties
		/// stepped back from, with the one Next returns to on top.
		/// </summary>
		readonly Stack<SEViewProperty> previous = new Stack<SEViewProperty>();
		readonly Stack<SEViewProperty> next = new Stack<SEViewProperty>();
		/// <summary>
		/// Entries wait here until DeleteObsoleteProperties drains them; its own lock keeps
		/// enqueuing and draining from interleaving.
		/// </summary>
		readonly Queue<SEViewProperty> propertiesToRemove = new Queue<SEViewProperty>();
		SEItemView currentView;

		#endregion

		#region constructor

		public ViewManager(TabControl tabControl, ICustomPanel customPanel)
		{
			this.tabControl = tabControl;
			// Starting empty means every page is one added by RegisterEvents, so page order
			// matches the order views were added or moved.
			this.tabControl.TabPages.Clear();
			this.customPanel = customPanel;
		}

		#endregion

		#region methodes

		/// <summary>
		/// Removal is deferred: the properties are only queued, and they leave both stacks the next
		/// time CanMoveBack, CanMoveNext or Load drains the queue.
		/// </summary>
		public void RemoveFromHistory(IEnumerable<SEViewProperty> properties)
		{
			var items = properties.ToList();
			if (items != null)
			{
				lock (propertiesToRemove)
					foreach (var viewProperty in items)
						propertiesToRemove.Enqueue(viewProperty);
			}
			ViewLoader.Loader.RefreshNavigationMenu();
		}

		public void Delete(IPMObject pmObject)
		{
			if (pmObject == null)
				return;

			// An exception from one page's view is traced and the loop goes on with the remaining
			// pages.
			lock (tabControl)
			{
				foreach (TabPage tabPage in tabControl.TabPages)
					try
					{
						var view = tabPage.Controls["control"] as SEItemView;
						if (view != null)
							view.Delete(pmObject);
					}
					catch(Exception ex)
					{
						Trace.WriteLine("VM> DELETE : " + ex);
					}
			}
		}

		public void Update(string key)
		{
			if(string.IsNullOrEmpty(key))
				return;

			lock (tabControl)
			{
				foreach (TabPage tabPage in tabControl.TabPages)
					try
					{
						var view = tabPage.Controls["control"] as SEItemView;
						if (view != null)
							view.Update(key);
					}
					catch (Exception ex)
					{
						Trace.WriteLine("VM> UPDATE : " + ex + ", KEY=" + key);
					}
			}
		}

		/// <summary>
		/// Same per-page broadcast as Update(string), keyed by the node instead of a string.
		/// </summary>
		public void Update(ISEItemNode item)
		{
			if (item == null)
				return;

			lock (tabControl)
			{
				foreach (TabPage tabPage in tabControl.TabPages)
					try
					{
						var view = tabPage.Controls["control"] as SEItemView;
						if (view != null)
							view.Update(item);
					}
					catch (Exception ex)
					{
						Trace.WriteLine("VM> UPDATE : " + ex);
					}
			}
		}

		/// <summary>
		/// Only views for which predicate returns true get the delete.
		/// </summary>
		public void Delete(IPMObject pmObject, Predicate<SEItemView> predicate)
		{
			if (pmObject == null)
				return;

			lock (tabControl)
			{
				foreach (TabPage tabPage in tabControl.TabPages)
					try
					{
						var view = tabPage.Controls["control"] as SEItemView;
						if (view != null && predicate(view))
							view.Delete(pmObject);
					}
					catch(Exception ex)
					{
						Trace.WriteLine("VM> DELETE : " + ex);
					}
			}
		}

		/// <summary>
		/// Does nothing when either argument is null; unlike the Delete and Update broadcasts, an
		/// exception from a view is not caught here.
		/// </summary>
		public void AddItemNode(ISEItemNode itemNode, Predicate<SEItemView> predicate)
		{
			if (predicate != null && itemNode != null)
			{
				lock (tabControl)
				{
					foreach (TabPage tabPage in tabControl.TabPages)
					{
						var view = tabPage.Controls["control"] as SEItemView;
						if (view != null && predicate(view))
							view.AddItemNode(itemNode);
					}
				}
			}
		}


		public void Dispose()
		{
			foreach (TabPage tabPage in tabControl.TabPages)
				UnregisterEvents(tabPage);
		}

		public event EventHandler ClearDynamicsMenus;
		public event EventHandler<LoadViewEventArgs> LoadView;
		public event EventHandler<SEItemSelectedEventArgs> LoadDynamicMenus;
		public event EventHandler<SelectTreeItemArgs> SelectTreeItem;
		public event EventHandler<SelectRootTreeItemArgs> SelectRootTreeItem;

		#endregion

		#region view events

		/// <summary>
		/// Hooks the view's events, renders it once with a full update, shows its title in the
		/// panel header, then wraps it in a new tab page appended at the end.
		/// </summary>
		private void RegisterEvents(SEItemView view, PromptFactory prompt)
		{
			view.LoadDynamicMenus += ViewLoadDynamicMenus;
			view.LoadView += ViewLoadView;
			view.ClearDynamicsMenus += ViewClearDynamicsMenus;
			view.UpdateViewHeader += ViewUpdateHeader;
			view.SelectRootTreeItem += ViewSelectRootTreeItem;
			view.SelectTreeItem += ViewSelectTreeItem;

			view.Prompt = prompt;
			view.UpdateView(true);
			
			customPanel.HeaderText = view.Properties.Title;
			customPanel.HeaderImage = view.Properties.TitleImage;
			// This name is the key every lookup uses through Controls["control"].
			view.Name = "control";
			view.Dock = DockStyle.Fill;
			
			var tabPage = new TabPage
			              	{
			              		BackColor = Color.White,
			              		Padding = new Padding(0)
			              	};
			
			tabPage.Controls.Add(view);
			tabPage.Name = Guid.NewGuid().ToString();
			tabControl.TabPages.Add(tabPage);
		}

		void ViewSelectRootTreeItem(object sender, SelectRootTreeItemArgs e)
		{
			if (SelectRootTreeItem != null)
				SelectRootTreeItem(this, e);
		}

		void ViewSelectTreeItem(object sender, SelectTreeItemArgs e)
		{
			if(SelectTreeItem != null)
				SelectTreeItem(this, e);
		}
		
		/// <summary>
		/// Reloads the title from the item node's properties for the view's ViewName rather than
		/// using the view's stored properties.
		/// </summary>
		void ViewUpdateHeader(object sender, EventArgs e)
		{
			var seItemView = sender as SEItemView;
			if (seItemView != null &&seItemView.Properties != null && seItemView.Properties.ItemNode != null)
			{
				var properties = seItemView.Properties.ItemNode.GetViewProperties(seItemView.ViewName);
				if (properties != null)
				{
					MethodInvoker mi = () =>
					{
						customPanel.HeaderText = properties.Title;
						customPanel.HeaderImage = properties.TitleImage;
					};
					// Marshals the header change onto the control's UI thread when the event comes
					// from another thread.
					if(tabControl.InvokeRequired)
						tabControl.BeginInvoke(mi);
					else
						mi();
				}
			}
		}

		/// <summary>
		/// Removes the page first, then unhooks the handlers added in RegisterEvents, detaches the
		/// view and unloads and disposes it.
		/// </summary>
		private void UnregisterEvents(TabPage tabPage)
		{
			if(tabPage != null)
			{
				lock (tabControl)
					tabControl.TabPages.Remove(tabPage);
				var view = tabPage.Controls["control"] as ISEItemView;
				if (view != null)
				{
					view.LoadDynamicMenus -= ViewLoadDynamicMenus;
					view.LoadView -= ViewLoadView;
					view.ClearDynamicsMenus -= ViewClearDynamicsMenus;
					view.UpdateViewHeader -= ViewUpdateHeader;
					view.SelectTreeItem -= ViewSelectTreeItem;
					view.SelectRootTreeItem -= ViewSelectRootTreeItem;
					tabPage.Controls.Clear();
					view.UnLoadView();
					view.Dispose();
				}
			}
		}

		/// <summary>
		/// Page 0 is the least recently shown, because new pages are appended and reused pages are
		/// moved to the end in Load.
		/// </summary>
		private void RemoveOlderView()
		{
			if (tabControl.TabPages.Count > 0)
			{
				TabPage tabPage = tabControl.TabPages[0];
				UnregisterEvents(tabPage);
			}
		}

		#endregion

		#region properties

		/// <summary>
		/// The top of previous is the current view, so going back needs a second entry: with
		/// previous holding A then B on top, Count is 2 and back leads to A.
		/// </summary>
		public bool CanMoveBack
		{
			get
			{
				DeleteObsoleteProperties();
				return previous.Count > 1;
			}
		}

		public bool CanMoveNext
		{
			get
			{
				DeleteObsoleteProperties();
				return next.Count > 0;
			}
		}

		public IEnumerable<SEViewProperty> PreviousList
		{
			get
			{
				return previous;
			}
		}

		public IEnumerable<SEViewProperty> NextList
		{
			get
			{
				return next;
			}
		}

		/// <summary>
		/// Union drops properties present in both stacks; each stack enumerates from its top.
		/// </summary>
		public IEnumerable<SEViewProperty> PreviousAndNextList
		{
			get
			{
				return PreviousList.Union(NextList);
			}
		}

		/// <summary>
		/// Drains every queued property and removes it from both history stacks.
		/// </summary>
		private void DeleteObsoleteProperties()
		{
			lock (propertiesToRemove)
			{
				while (propertiesToRemove.Count > 0)
				{
					SEViewProperty property = propertiesToRemove.Dequeue();
					EnumerationSet.Remove(previous, property);
					EnumerationSet.Remove(next, property);
				}
			}
		}

		public SEItemView CurrentView
		{
			get
			{
				return currentView;
			}
		}

		#endregion

		#region load method

		/// <summary>
		/// A back or next property is only a request; the real target is taken from the history
		/// stacks before a view is found or created.
		/// </summary>
		public void Load(SEViewProperty property, PromptFactory prompt)
		{
			var goBack = false;
			var goNext = false;

			DeleteObsoleteProperties();

			if (property == null)
				return;

			//If current view can go back or forward, let it do
			if (property.IsBack)
			{
				// A true result means the view handled the step inside itself, so history and tabs
				// are left unchanged.
				if (currentView.Back())
					return;
				
				// With previous A then B on top, B moves onto next and A becomes the target,
				// staying on top of previous.
				next.Push(previous.Pop());
				property = previous.Peek();
				goBack = true;
			}
			else if (property.IsNext)
				if (currentView.Next())
					return;
				else
				{
					// The target is the most recent entry stepped back from.
					property = next.Pop();
					goNext = true;
				}



			// A property not in history always gets a new view, even if an open tab shows the same
			// node.
			if (!previous.Any(item => property.Equals(item)))
			{
				if (tabControl.TabPages.Count >= MaxViews)
					RemoveOlderView();

				// ViewType must produce an SEItemView with a parameterless constructor, or the
				// load fails with an exception.
				var newView = Activator.CreateInstance(property.ViewType) as SEItemView;
				if (newView == null)
					throw new NullReferenceException("VIEW");

				newView.Properties = property;
				RegisterEvents(newView, prompt);
				// RegisterEvents appended the page, so the last page holds the new view.
				tabControl.SelectTab(tabControl.TabPages[tabControl.TabPages.Count - 1]);
				
				previous.Push(property, HISTORY_DEPTH);
				currentView = newView;
			
			}
			else
			{
				int index;
				// index is the page position of the matching view, or -1 when none matches.
				SEItemView oldView = ViewExist2(property, out index);
				if (oldView != null)
				{
				    if (property.ForceReload)
                        oldView.Properties = property;
					customPanel.HeaderText = oldView.Properties.Title;

					customPanel.HeaderImage = oldView.Properties.TitleImage;

					lock (tabControl)
					{
						//move up to last
						if (index < (tabControl.TabPages.Count - 1))
						{
							// Moving the page to the end keeps page 0 the least recently shown,
							// which RemoveOlderView closes.
							TabPage page = tabControl.TabPages[index];
							tabControl.TabPages.RemoveAt(index);
							Application.DoEvents();
							tabControl.TabPages.Add(page);
						}
					}
					tabControl.SelectTab(tabControl.TabPages.Count - 1);
					// The view reloads fully when the property asks for it or when reached through
					// back or next navigation, once its page is shown: a control it selects in its
					// hidden page had Mono's TabControl, removing that page, ask for a stale index.
					oldView.UpdateView(property.ForceReload || goNext || goBack);
				}
				else
				{
					if (tabControl.TabPages.Count >= MaxViews)
						RemoveOlderView();

					oldView = Activator.CreateInstance(property.ViewType) as SEItemView;
					if (oldView == null)
						throw new NullReferenceException("VIEW");

					oldView.Properties = property;
					RegisterEvents(oldView, prompt);
					tabControl.SelectTab(tabControl.TabPages[tabControl.TabPages.Count - 1]);
				}

				// Reusing the view already shown adds no history entry.
				if (currentView != oldView)
				{
					// On back the target is already on top of previous, so pushing it again would
					// duplicate it.
					if (!goBack)
						previous.Push(oldView.Properties, HISTORY_DEPTH);
					currentView = oldView;
				}
				
			}
		}


		#endregion

		#region private methods

		void ViewClearDynamicsMenus(object sender, EventArgs e)
		{
			if (ClearDynamicsMenus != null)
				ClearDynamicsMenus(this, e);
		}

		void ViewLoadView(object sender, LoadViewEventArgs e)
		{
			if (LoadView != null)
				LoadView(this, e);
		}

		void ViewLoadDynamicMenus(object sender, SEItemSelectedEventArgs e)
		{
			if (LoadDynamicMenus != null)
				LoadDynamicMenus(this, e);
		}

		/// <summary>
		/// A view matches when it shows an equal item node and is of exactly the property's view
		/// type; the first match in page order wins.
		/// </summary>
		private SEItemView ViewExist2(SEViewProperty property, out int index)
		{
			index = 0;
			if (tabControl.TabPages != null && tabControl.TabPages.Count > 0)
			{

				foreach (TabPage tabPage in tabControl.TabPages)
				{
					var view = tabPage.Controls["control"] as SEItemView;
					if (view != null)
					{
						if (Equals(property.ItemNode, view.ItemNode) && property.ViewType == view.GetType())
							return view;
					}
					// Pages without a view are still counted, so index stays a valid TabPages
					// position.
					index++;
				}
			}
			index = -1;
			return null;
		}
		#endregion
	}

	/// <summary>
	/// Event data carrying the item view that was removed.
	/// </summary>
	public class ViewRemovedArgs : EventArgs
	{
		private readonly SEItemView itemView;

		public ViewRemovedArgs(SEItemView itemView)
		{
			this.itemView = itemView;
		}

		public SEItemView ItemView
		{
			get
			{
				return itemView;
			}
		}
	}
}
