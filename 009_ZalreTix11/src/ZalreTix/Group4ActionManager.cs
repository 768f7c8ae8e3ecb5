/*
 * Keeps a shared table of open conference windows keyed by conference id and routes incoming
 * messages to them. AddMessage first tries InternalAddMessage, which either delivers to the window
 * already held under the id or re-keys a matching window to the new id. Only when neither happens
 * does it open a new window through ShowConference. ShowConference registers the window, adds its
 * guests, hooks Closed so the window leaves the table, and then shows it. All callers reach the
 * methods through the single static Instance.
 */
using System;
using Com.EltaNex.Common.ToolBox;
using ZalreTix.Client.Windows;
using ZalreTix.Remote.Dto;
using PM = ZalreTix.Client.PM;

namespace ZalreTix
{
	public class Group4ActionManager
	{
	
		/// <summary>
		/// Private, so the static instance field holds the only object.
		/// </summary>
		private Group4ActionManager()
		{
		}

		public static Group4ActionManager Instance
		{
			get
			{
				return instance;
			}
		}

        /// <summary>
        /// 创建新的会议窗口
        /// </summary>
        /// <param name="id">会议id</param>
        /// <param name="type">会议类型</param>
        /// <param name="from">创建者</param>
        /// <param name="to">会议对象(参会者)</param>
        /// <param name="msg">msg</param>
        public void ShowConference(Guid id, XAskJoinType type, XPeer from, XGroup to, string msg)
        {
            // Wraps the single group in a list so both overloads share one creation path.
            System.Collections.IList list = CollectionsFactory.CreateArrayList();
            list.Add(to);
            ShowConference(id, type, from, list, msg);
        }

        /// <summary>
        /// 创建新的会议窗口
        /// </summary>
        /// <param name="id">会议id</param>
        /// <param name="type">会议类型</param>
        /// <param name="from">创建者</param>
        /// <param name="to">会议对象(参会者)</param>
        /// <param name="msg">msg</param>
        public void ShowConference(Guid id, XAskJoinType type, XPeer from, System.Collections.IList to, string msg)
        {
            try
            {
                Assert.IsValid(to);
                XPeer localPeer = PM.PMZalreTix.Root.PeerService.GetLocalPeer();
                XGroup group = null;
                // Only a group in first position becomes the window's current group; a peer there,
                // or an empty list, leaves it null.
                if(to != null && to.Count > 0) group = to[0] as XGroup;
                Group4ActionForm conf = new Group4ActionForm(localPeer, group, id, type, from);

                // The window is added to the table before guests and messages, so a later throw in
                // this try reaches the catch, which drops the entry held under the passed id.
                lock (conferences)
                {
                    // Hashtable.Add throws on a key that is already present, so a second window
                    // for the same id ends up in the catch and is never shown.
                    conferences.Add(conf.Id, conf);
                }

                foreach (object o in to)
                {
                    if (o is XPeer) conf.AddGuest((XPeer)o);
                    else if (o is XGroup)
                    {
                        conf.AddGuest((XGroup)o);
                        bool isMember = PM.PMZalreTix.Root.GroupService.IsMember(from.Id, ((XGroup)o).Id);
						// For a bulletin, the sender joins as a guest when not a member of the
						// group, or when the sender is the local user. For example, a member
						// sending from another machine is not added.
						if (conf.Type == XAskJoinType.Bulletin && (!isMember || from.Id.Equals(localPeer.Id))) conf.AddGuest(from);
                    }
                }
		
                conf.Closed += new EventHandler(conf_Closed);
                // A message is added only when it is non-null, passes StringUtilities.IsValid and
                // has a sender.
                if (msg != null && StringUtilities.IsValid(msg) && from != null) conf.AddMessage(from, msg);
                conf.Show(PM.PMZalreTix.Root.PromptFactory.Container);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
                lock (conferences)
                {
                    if (conferences.ContainsKey(id)) conferences.Remove(id);
                }
            }
        }

        /// <summary>
        /// Removes the window by its current Id, which may differ from the id it was created with
        /// if InternalAddMessage re-keyed it.
        /// </summary>
        static void conf_Closed(object sender, EventArgs e)
        {
            try
            {
                Group4ActionForm conf = sender as Group4ActionForm;
                if (conf != null)
                {
                    lock (conferences)
                    {
                        conferences.Remove(conf.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                PM.PMZalreTix.Root.PromptFactory.ShowError(ex, false);
            }
        }

        /// <summary>
        /// Add a msg to an existing conference, or create a conference window when none matches
        /// </summary>
        /// <param name="id">会议Id</param>
        /// <param name="type">会议类型</param>
        /// <param name="from">会议创建者</param>
        /// <param name="to">会议对象</param>
        /// <param name="msg"></param>
        public void AddMessage(Guid id, XAskJoinType type, XPeer from, XGroup to, string msg)
        {
            //如果已经添加，则无需再进行创建会议或是唤醒会议等操作
            if(!Instance.InternalAddMessage(id, type, from, to, msg))
            {
                //创建新的会议窗口
                XPeer localPeer = PM.PMZalreTix.Root.PeerService.GetLocalPeer();
                // && binds tighter than ||, so this returns when to is null, or when a
                // non-bulletin comes from the local user. A conference sent by the local peer
                // therefore opens no window here.
                if (type != XAskJoinType.Bulletin && from.Id.Equals(localPeer.Id) || to == null) return;
                ShowConference(id, type, from, to, msg);
                //如果已经有管理者，但是本地用户不是管理员，则默认禁用按钮
                bool isModerator = PM.PMZalreTix.Root.GroupService.IsModerator(localPeer.Id, to.Id);
                // This runs after ShowConference, so the window is already registered under id
                // when DisableConfButtons looks it up.
                if(type == XAskJoinType.Conference && to.HasModerator && !isModerator) DisableConfButtons(id);
            }
        }

        /// <summary>
        /// disable consent,petition,decline button with been passed in conference id
        /// </summary>
        /// <param name="_id">conference id</param>
        public void DisableConfButtons(Guid _id)
        {
            // Does nothing when no window is registered under the id.
            lock(conferences)
            {
                if (conferences.ContainsKey(_id))
                {
                    Group4ActionForm conf;
                    Assert.IsValid(conf = (Group4ActionForm)conferences[_id]);
                    conf.DisableButtons();
                }
            }
        }


        /// <summary>
        /// Returns true when an existing window took over the id, which tells AddMessage not to
        /// open a new one. In the re-key path the message itself is not added.
        /// </summary>
        private bool InternalAddMessage(Guid id, XAskJoinType type, XPeer from, XGroup to, string msg)
        {
            try
            {
                Assert.Argument(from, "from");
                bool result = false;
                lock (conferences)
                {
                    Group4ActionForm conf = null;
					
					//if the conference is in the map already, just handle it
                    if (conferences.ContainsKey(id))
                    {
                        conf = (Group4ActionForm)conferences[id];
                        // A disposed window still counts as handled, so the message is dropped and
                        // no new window is opened.
                        if (conf.IsDisposed) return true;
                        lock (conf)
                        {
                            conf.AddMessage(from, msg);
                        }
                        result = true;
                        return result;
                    }

                    // The table is changed inside this loop, so the break after re-keying is what
                    // keeps the enumeration from going on over a modified table.
                    foreach (System.Collections.DictionaryEntry de in conferences)
                    {
                        conf = de.Value as Group4ActionForm;
                        //special for invitation in conference format, if just matchs conference initiator, consent or petition, replace the old conference id
                        if (conf != null)
                        {
                            // to.Id is read only after the initiator matches and a current group
                            // exists. A null to then throws, and the catch returns false.
                            if (conf.ActionInitiator != null && conf.ActionInitiator.Id == from.Id && conf.CurrentGroup != null
                                && conf.CurrentGroup.Id == to.Id && conf.Type == type && (!conf.ButtonsDisabled))
                            {
                                conferences.Remove(conf.Id);
                                conf.Id = id;
                                conferences.Add(id, conf);
                                result = true;
                                break;
                            }
                        }
                    }

                }
				
                return result;
            }
            catch (Exception ex)
            {
                // Any failure drops the entry under id and returns false, so AddMessage goes on to
                // create a window.
                lock (conferences)
                {
                    if (conferences.ContainsKey(id)) conferences.Remove(id);
                }
                System.Diagnostics.Trace.WriteLine(ex.ToString());
                return false;
            }
        }
		
		private static readonly Group4ActionManager instance = new Group4ActionManager();
		/// <summary>
		/// The synchronized wrapper covers single calls only. Check-then-act steps and enumeration
		/// also take the explicit lock.
		/// </summary>
		private static readonly System.Collections.Hashtable conferences = System.Collections.Hashtable.Synchronized(new System.Collections.Hashtable());
    }
}
