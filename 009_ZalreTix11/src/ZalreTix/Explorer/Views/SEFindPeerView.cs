/*
 * Searches for peers by a text filter on the LAN and/or the internet and lets the user add the
 * checked results as contacts. The start button runs Search on a worker thread, and m_check, set
 * from 0 to 1 by compare-exchange, marks a running search so that a second click stops it instead.
 * LAN results arrive later through PeerDiscovered events, which UpdateView subscribes to and
 * UnLoadView unsubscribes from, and they are matched to the current search by the sourceId Guid.
 * WAN results are returned directly. AddResults moves work onto the UI thread, and the finally
 * block in Search resets the state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using ZalreTix.Client;
using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters;
using ZalreTix.Client.UIAdapters.WinForms;
using ZalreTix.Explorer.Root;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.EventArgument;
using ZalreTix.Remote.Server;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.UI;
using SEImageIndex = Com.EltaNex.UI.ZalteVanImageIndex;
using System.Linq;
using DeviceCharacteristics = ZalreTix.Remote.XPeerCharacteristics;

namespace ZalreTix.Explorer.Views
{
    public partial class SEFindPeerView : SEItemView
    {
        /// <summary>
        /// Worker thread running Search. It is set to null by StopSearch.
        /// </summary>
        private Thread m_search_thread;
        /// <summary>
        /// Holds 1 while a search runs and 0 otherwise. It is set in findStartBtn_Click and returns
        /// to 0 only at the end of Search's finally block.
        /// </summary>
        private Int32 m_check;
        /// <summary>
        /// Regenerated at the start of each Search. Discovery events carrying any other id are
        /// ignored.
        /// </summary>
        private Guid sourceId;
        /// <summary>
        /// Set by AddResults once a non-empty batch is shown. Search's finally reads it to choose
        /// between checkboxes and the no-result text.
        /// </summary>
        private bool resultFound;
        public SEFindPeerView()
        {
            InitializeComponent();

            ImageHelper.SetImageToButton(findStartBtn, SEImageIndex.IconSearch, ContentAlignment.MiddleLeft);
            ImageHelper.SetImageToButton(findSaveBtn, SEImageIndex.TargetSearch, ContentAlignment.MiddleLeft);
            ImageHelper.SetImageToButton(findCnclBtn, SEImageIndex.IconAbort, ContentAlignment.MiddleLeft);

            LocalizedString.LocalizeComponents(this);
            this.toolTip1.AutoPopDelay = Int32.MaxValue - 1;
        }
        /// <summary>
        /// Resets the view: it subscribes to peer discovery, stops any running search, clears the
        /// results and empties the search box. The subscription is made on every call, and
        /// UnLoadView removes it.
        /// </summary>
        public override void UpdateView(bool force)
        {
            SESrv.Instance.ClientObserver.Subcribe2Event(EventType.PeerDiscovered, PeerDiscoveredHandler);

            //clear controls
            StopSearch();
            findSaveBtn.Enabled = false;
            this.resultFound = false;
            this.userListControl1.Clear();
            this.findResultLbl.Text = String.Empty;
            this.findText.Text = String.Empty;
            this.findText.Focus();
            this.findText.Select();
        }
        public override void UnLoadView()
        {
            SESrv.Instance.ClientObserver.Unsubcribe2Event(EventType.PeerDiscovered, PeerDiscoveredHandler);
        }
        /// <summary>
        /// Drops events of any other argument type and results from earlier searches whose sourceId
        /// differs.
        /// </summary>
        private void PeerDiscoveredHandler(Object sender, EventArgs e)
        {

            PeerDiscoveredEventArgs arg = e as PeerDiscoveredEventArgs;
            if (arg != null)
            {
                if (arg.SourceId == sourceId)
                {
                    this.AddResults(arg.Peers);
                }
            }
        }
        #region UI Event handler
        private void findStartBtn_Click(Object sender, EventArgs e)
        {
            try
            {
                // The thrown message key is reported by the catch below through the error prompt.
                if (!StringUtilities.IsValid(findText.Text)) throw new Exception("invalid_search_req");

                // If m_check was already 1, a search is running and this click acts as Stop. The
                // flag is not reset here.
                if (Interlocked.CompareExchange(ref m_check, 1, 0) == 1)
                {
                    this.StopSearch();
                    return;
                }

               this.userListControl1.Clear();

               findText.Enabled = false;
               findSaveBtn.Enabled = false;

               findStartBtn.Text = LocalizedString.Get("Button.FindStop");
               ImageHelper.SetImageToButton(findStartBtn, SEImageIndex.IconStop, ContentAlignment.MiddleLeft);
               findResultLbl.Text = "";
               userListControl1.Enabled = true;
               userListControl1.Clear();
               this.LaunchSearch();
               progressBar.Style = ProgressBarStyle.Marquee;
            }
            catch (Exception ex)
            {
               SESrv.Instance.Prompt.ShowError(ex, false);
            }
        }
        private void LaunchSearch()
        {
            // Turns '*' into '%' for the finder, so "jo*n" becomes "jo%n".
            String filter = findText.Text.Replace('*', '%');
            m_search_thread = new Thread(new ParameterizedThreadStart(Search));
            m_search_thread.Start(filter);
        }
        /// <summary>
        /// Called from both the worker and the UI thread. Off the UI thread it only posts itself
        /// and returns. Otherwise it interrupts a sleeping worker or aborts it, and the resulting
        /// exception is caught inside Search. It then restores the idle button, text box and
        /// progress bar.
        /// </summary>
        private void StopSearch()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(StopSearch));
                return;
            }
            if (m_search_thread != null)
            {
                if (m_search_thread.ThreadState == ThreadState.WaitSleepJoin)
                    m_search_thread.Interrupt();
                else
                    m_search_thread.Abort();

            }
            m_search_thread = null;
            findText.Enabled = true;
            findStartBtn.Enabled = true;
            findStartBtn.Text = LocalizedString.Get("Button.FindStart");
            ImageHelper.SetImageToButton(findStartBtn, SEImageIndex.IconSearch, ContentAlignment.MiddleLeft);
            progressBar.Style = ProgressBarStyle.Blocks;
            progressBar.Value = 0;
        }
        /// <summary>
        /// Runs on the worker thread. A LAN search only starts the search, and its results come
        /// later as events. A WAN search returns a list, which is added at once, then sleeps until
        /// 5 s have passed since beginTime. Both paths then sleep another fixed 5 s. Example: if
        /// the WAN call takes 1200 ms, the thread sleeps 3800 ms and then 5000 ms, about 10 s in
        /// total.
        /// </summary>
        private void Search(Object req)
        {
            this.BeginInvoke((MethodInvoker)delegate { userListControl1.UseCheckBox = true; });
            DateTime beginTime = DateTime.Now;
            // Assigned before either search call so that this search's discovery events match.
            this.sourceId = Guid.NewGuid();
            String filter = req as String;
            try
            {

                // With neither box checked it returns at once, and the finally block still shows
                // the no-result text.
                if (!this.LANCB.Checked && !this.InternetCB.Checked)
                    return;
                if (this.LANCB.Checked)
                    PMContactFinder.SearchOnLan(this.sourceId, filter);
                if (InternetCB.Checked)
                {
                    IList<XPeer> results  = PMContactFinder.SearchOnWan(this.sourceId, filter);
                    AddResults(results);
                    #region Ensure the search waiting 5 second
                    int waitMilliseconds = 5000;
                    waitMilliseconds -= (Int32)(DateTime.Now - beginTime).TotalMilliseconds;
                    if (waitMilliseconds > 0)
                        Thread.Sleep(waitMilliseconds);
                    #endregion
                }

                Thread.Sleep(5 * 1000);

            }
            catch (Exception ex)
            {
                // Interrupt and Abort come from StopSearch, so they end the search without an
                // error prompt.
                if (!(ex is ThreadInterruptedException) && !(ex is ThreadAbortException))
                    SESrv.Instance.Prompt.ShowError(ex, false);
            }
            finally
            {

                // Copied into a local because resultFound is reset below before the posted
                // delegate runs on the UI thread.
                bool found = this.resultFound;
                MethodInvoker done = delegate
                {
                    userListControl1.UseCheckBox = found;

                    if (!found)
                    {
                        //there is no results.
                        userListControl1.AddText(LocalizedString.Get("no_result"));
                    }
                };
                this.BeginInvoke(done);
                // Called from the worker, so it just posts itself to the UI thread.
                StopSearch();
                this.resultFound = false;
                // Cleared last, so a new search can start only after the cleanup above.
                Interlocked.Exchange(ref m_check, 0);
            }
        }
        /// <summary>
        /// A null or empty list returns before marshalling and never sets resultFound. The service
        /// and monitor are assigned here because the designer leaves them null. The label shows the
        /// list's total count, not the size of this batch.
        /// </summary>
        private void AddResults(IList<XPeer> results)
        {
            if (results == null || results.Count == 0)
                return;
            if (this.InvokeRequired)
            {
                MethodInvoker mi = delegate { AddResults(results); };
                this.BeginInvoke(mi);
                return;
            }
            lock (userListControl1)
            {
                this.resultFound = true;
                userListControl1.PeerService = SESrv.Instance.PeerService;
                userListControl1.PeerMonitor = SESrv.Instance.PeerMonitor;
                foreach (XPeer result in results)
                {
                    ContactNode cnode = new ContactNode(new PMContact(result, null));
                    this.userListControl1.AddObject(cnode, cnode.GetSearchImage);
                }
                this.userListControl1.Sort();
                findResultLbl.Text = LocalizedString.Get("n_peer_found", userListControl1.Count);
            }
        }
        #endregion

        #region Search event handlers
        /// <summary>
        /// Enter (character 13) triggers the start/stop button.
        /// </summary>
        private void findText_KeyPress(Object sender, KeyPressEventArgs e)
        {
           if (e.KeyChar == 13) this.findStartBtn.PerformClick();
        }
        /// <summary>
        /// For an editable item, the save button is enabled only while any item is checked. For a
        /// read-only contact that is already a known peer, a permanent refusal shows an alert. A
        /// temporary refusal asks for confirmation, and an answer of 0 sends an acceptance response
        /// and removes the item at ue.Index.
        /// </summary>
        private void userListControl1_ItemCheck(Object sender, UserListItemCheckedArgs ue)
        {
            if (ue != null)
            {
               if (!ue.IsReadOnly)
               {
                  this.findSaveBtn.Enabled = this.userListControl1.CheckedItems.Count > 0;
               }
               else
               {
                  if (ue.ItemNode is ContactNode)
                  {
                     ContactNode cnode = (ContactNode)ue.ItemNode;
                     Boolean isKnownPeer = SESrv.Instance.PeerService.IsKnownPeer(cnode.Id);
                     if (isKnownPeer)
                     {
                        XPeer peer = SESrv.Instance.PeerService.LoadPeerById(cnode.Id, true);
                        if ((peer.Characteristics & DeviceCharacteristics.PermRefuseAccept) == DeviceCharacteristics.PermRefuseAccept)
                        {
                           SESrv.Instance.Prompt.ShowAlert("Message.User.RefuseRemote", this, cnode.Name);
                        }
                        else if ((peer.Characteristics & DeviceCharacteristics.TempRefuseAccept) == DeviceCharacteristics.TempRefuseAccept)
                        {
                           int ret = SESrv.Instance.Prompt.AskConfirm("Message.User.Refuse2", this, cnode.Name);
                           if (ret == 0)
                           {
                              SESrv.Instance.PeerService.SendAcceptationResponse(cnode.Id, true, true);
                              this.userListControl1.RemoveObjectAt(ue.Index);
                           }
                        }
                     }
                  }
               }
            }
        }
        /// <summary>
        /// Stops any search first. It passes each checked item's PMObject to AddSearchedItems, and
        /// if more than zero are added, it asks the root tree to select the Peers node.
        /// </summary>
        private void findSaveBtn_Click(Object sender, EventArgs e)
        {
            this.StopSearch();
            try
            {
                IList<ISEItemNode> checkedItems = this.userListControl1.CheckedItems;
                if (checkedItems == null || checkedItems.Count <= 0)
                    return;
                if (PMContactFinder.AddSearchedItems(checkedItems.Select(item => item.PMObject)) > 0)
                    this.OnSelectRootTreeItem(new SelectRootTreeItemArgs(SEItemNodeType.Peers));
            }
            catch (Exception ex)
            {
                SESrv.Instance.Prompt.ShowError(ex, false);
            }
        }
        private void findText_TextChanged(object sender, System.EventArgs e)
        {
        }
        #endregion
    }
}
