using System;
using System.Collections;
using System.Windows.Forms;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.GroupService;

namespace Com.EltaNex.Applications
{
	public class ConferenceManager
	{
		#region FIELDS

		// the singleton pattern
		private static ConferenceManager singleton = null;

		// the history files path
		private static string	historyPath = null;

		#endregion

		#region METHODS

		private static void AssertState()
		{
			Assert.IsValid(singleton);
		}

		#endregion

		#region CONSTRUCTOR, DESTRUCTOR

		// hide construction/initialization
		private readonly Hashtable conferences = null;

		private ConferenceManager()
		{
			// initialize conferences hashtable
			if (conferences == null)
				conferences = Hashtable.Synchronized(new Hashtable());
		}

		#endregion

		#region SINGLETON CREATION/RETRIEVAL

		public static void Init(string _historyPath)                           
		{
            Assert.String(_historyPath, "history_path");

            // Init may run again: the existing instance is kept and only the history path is
            // replaced.
            lock (typeof(ConferenceManager))
			{
				if (singleton == null)
				{
					singleton = new ConferenceManager();
				}
				
                // set the history path
                historyPath = _historyPath;
			}
		}

		public static ConferenceManager Get()
		{
			AssertState();
			return singleton;
		}

		#endregion

		#region METHODS

		/// <summary>
		/// Called by the message handler, if and only if a conference dialog is already opened and
		/// ready to accept messages from peers. If there is no open dialog, the caller will get false as
		/// value, so that it can call for a creation dialog of a conference using the ShowConference() method.
		/// </summary>
		public bool AddMessageToConf(Guid _id, ConferenceType _type, IPeer _from, IGroup _to, string _msg)
		{
			Assert.Argument(_from, "from");
			AssertState();

			bool result = false;

			// The synchronized wrapper guards single calls only, so the check-then-rekey sequence
			// needs this explicit lock.
			lock (conferences)
			{
				// try to get the corresponding open dialog
				if (conferences.ContainsKey(_id))
				{
					Conference conf;
					Assert.IsValid(conf = (Conference)conferences[_id]);
					
					// add the message to its own list
					lock (conf)
					{
						conf.AddMessage(_from, _msg);
                        conf.StartFlash();
                    }
					result = true;
				}
					// or try to get a conference with the same initiator and the same list!
				else
				{
					// No window has this id yet: reuse an open, still-enabled window with the same
					// initiator, group and type, rekeying it under the new id so later messages
					// find it directly.
					foreach (DictionaryEntry dicItem in conferences)
					{
						Conference conf = dicItem.Value as Conference;
						if (conf != null)
						{
							// if the initiator and the group are the same for both conferences
							if (conf.ActionInitiator != null && conf.ActionInitiator.Id == _from.Id
								&& conf.CurrentGroup != null && conf.CurrentGroup.Id == _to.Id
								&& conf.Type == _type && !conf.ButtonsDisabled)
							{
								// Remove before changing Id and re-adding; Hashtable.Add throws on
								// a duplicate key, and conf_Closed removes by the current Id.
								conferences.Remove(conf.Id);
								conf.Id = _id;
								conferences.Add(_id, conf);
								conf.AddMessage(_from, _msg);
								result = true;
								// Stop at the first match; the collection was modified, so
								// continuing the enumeration would throw.
								break;
							}
						}
					}
				}
			}
			return result;
		}
		
		/// <summary>
		/// Called by a message handler when a peer wants to open a conference dialog with one or
		/// several other persons. Only the local peer will open the dialog box.
		/// </summary>
		public void ShowConference(Control parent, Guid _id, ConferenceType _type, IPeer _from, 
			IGroup _to, string _msg, Conference.SendMessage sendHandler, 
			Conference.Accepted acceptedHandler, Conference.Refused refusedHandler)
		{
			IList toList = CollectionsFactory.CreateArrayList();
			toList.Add(_to);
			
			ShowConference(parent, _id, _type, _from, toList, _msg, sendHandler, acceptedHandler, refusedHandler);
		}
	
		public delegate void ShowConferenceDelegate(Control parent, Guid _id, ConferenceType _type, IPeer _from, 
			IList _to, string _msg, Conference.SendMessage sendHandler, 
			Conference.Accepted acceptedHandler, Conference.Refused refusedHandler);
		
		public void ShowConference(Control parent, Guid _id, ConferenceType _type, IPeer _from, 
			IList _to, string _msg, Conference.SendMessage sendHandler, 
			Conference.Accepted acceptedHandler, Conference.Refused refusedHandler)
		{
			// Windows must be created on the thread that owns parent; from any other thread the
			// call is re-queued there with the same arguments and returns at once.
			if (parent.InvokeRequired)
			{
				ShowConferenceDelegate showConfDelegate = new ShowConferenceDelegate(ShowConference);

				parent.BeginInvoke(showConfDelegate, new object[] {parent, _id, _type, _from, 
					_to, _msg, sendHandler, acceptedHandler, refusedHandler});
			}
			else
			{
				try
				{
					Assert.IsValid(_to);
					Assert.IsValid(sendHandler);

					IPeer local = PeerServiceSingleton.Get().Local;
					IGroup group = null;
					// The first entry of the list becomes the conference's group; when it is a
					// peer, group stays null.
					if (_to != null && _to.Count > 0)
						group = _to[0] as IGroup;

					Conference conf = new Conference(local, 
							group, _id, _type, _from, historyPath); 

					lock (conferences)
					{
						// Registered before guests and handlers are added, so a message arriving
						// meanwhile is routed here rather than opening a second window; Add throws
						// if the id is already present.
						conferences.Add(conf.Id, conf);
					}

					foreach (object obj in _to)
					{
						if (obj is IPeer)
							conf.AddGuest((IPeer)obj);
						else if (obj is IGroup)
						{
							conf.AddGuest((IGroup)obj);
								// if sender is not a member of the group, automatically add sender
							if (conf.Type == ConferenceType.Broadcast && ! ((IGroup)obj).IsMember(_from) && !_from.Equals(local))
							{
								conf.AddGuest(_from);
							}
						}
					}

					// Removes the entry when the window closes, so a later message with this id
					// yields false and a new window is opened.
					conf.Closed += new EventHandler(conf_Closed);
					conf.SendMessageHandler += sendHandler;

					if (acceptedHandler != null)
						conf.AcceptedHandler += acceptedHandler;
					if (refusedHandler != null)
						conf.RefusedHandler += refusedHandler;
   					// Empty or invalid text opens the window without an initial message.
   					if (_msg != null && StringUtilities.IsValid(_msg) && _from != null)
						conf.AddMessage(_from, _msg);
			
					conf.Show();
                    conf.StartFlash();
                }
				catch (Exception e)
				{
					Console.WriteLine(e);
				}
			}
		}

		public void DisableConfButtons(Guid _id)
		{
			lock (conferences)
			{
				if (conferences.ContainsKey(_id))
				{
					Conference conf;
					Assert.IsValid(conf = (Conference)conferences[_id]);
					conf.DisableButtons();
				}
			}
		}

		private void conf_Closed(object sender, EventArgs e)
		{
			Assert.True(sender is Conference);
			Guid id = ((Conference)sender).Id;

			lock (conferences)
			{
				conferences.Remove(id);
			}
		}

		#endregion

		#region DESTRUCTOR

		/// <summary>
		/// Open windows and their entries are not closed here; Get fails afterwards until Init is
		/// called again.
		/// </summary>
		public static void FreeRessources()
		{
			lock (typeof(ConferenceManager))
			{
				singleton = null;
			}
		}
		
		#endregion

	}
}
