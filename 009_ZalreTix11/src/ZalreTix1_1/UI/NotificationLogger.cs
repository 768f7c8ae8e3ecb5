/*
 * Keeps a log of notifications as one XML file per day, named yyyy_MM_dd.xml, in a notifications
 * folder. Init must set that folder before any logger can be built. Today's logger is cached in
 * currentLogger and rebuilt when the day changes, carrying over the Notify handlers. A logger for
 * another day is loaded fresh from an existing file. Each change writes to disk at once through
 * Save, and the modified flag lets Save skip calls with nothing new.
 */
using System;
using IO = System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Com.DrareNor.Logger;
using Com.EltaNex.Common.Exceptions;
using Com.EltaNex.Common.ToolBox;


namespace ZalreTix1_1.UI
{
	//notification logger
	public class NotificationLogger : INotificationService, IDisposable
	{
		/// <summary>
		/// Stays null until Init runs, and the constructor refuses to build a logger while it is
		/// null.
		/// </summary>
		private static String path = null;
		private static NotificationLogger currentLogger = null;

		private DateTime currentDate;
		private XmlDocument xd = null;
		private XmlNode root = null;

		private bool modified = false;

		public static void Init(String _logPath)
		{
			path = IO.Path.Combine(_logPath, "notifications");
			if(!IO.Directory.Exists(path)){
				IO.Directory.CreateDirectory(path);
			}
		}

		public static NotificationLogger GetLogger(DateTime _date)
		{
            if (!StringUtilities.IsValid(path))
				throw new EltaNexException("not_initialized");

			NotificationLogger res;

            // if _date is date of today, we return the current logger
			if(_date.Date.Equals(DateTime.Now.Date)){
				// Double-checked locking: the check is repeated inside the lock so that two
				// threads crossing midnight together build only one new logger.
				if(currentLogger == null || !currentLogger.currentDate.Date.Equals(_date.Date)){
					lock(typeof(NotificationLogger)){
						if(currentLogger == null || !currentLogger.currentDate.Date.Equals(_date.Date)){
							NotificationLogger previous = currentLogger;
							NotificationLogger next = new NotificationLogger();
							next.Load();
							// Notify subscribers registered on the previous day's logger keep
							// receiving events after the switch.
							if(previous != null) next.ep = previous.ep;
							currentLogger = next;
						}
					}
				}
				return currentLogger;
			}else{
				res = new NotificationLogger();
				// Passing false makes a missing file for a past day throw FileNotFoundException
				// instead of creating an empty log.
				res.Load(_date, false);
				return res;
			}
		}

		public static NotificationLogger GetLogger()
		{
			return GetLogger(DateTime.Now);
		}

		public INotificationService GetService(DateTime dt)
		{
			return GetLogger(dt);
		}

		private NotificationLogger()
		{
			if(path == null)
				throw new EltaNexException("not_initialized");
		}

		private void Load()
		{
			try{
				// Passing true starts a new empty Logs root when today's file does not exist yet.
				Load(DateTime.Now, true);
			}catch(XmlException){
				// save the current error file
				String fileName = IO.Path.Combine(path, string.Format("{0:yyyy_MM_dd}",currentDate)+".xml");
				// currentDate was set before xd.Load threw, so this is the same file name; the
				// broken file is kept as a .err copy and removed, so the retry starts a new log.
				if(IO.File.Exists(fileName)){
					IO.File.Copy(fileName, fileName+".err");
					FileHelper.SecureFileDelete(fileName);
				}
				Load(DateTime.Now, true);
			}
		}

		private void Load(DateTime _date, bool _force)
		{
			xd = new XmlDocument();
			currentDate = _date;

			String fileName = IO.Path.Combine(path, string.Format("{0:yyyy_MM_dd}",currentDate)+".xml");
			if(IO.File.Exists(fileName)) xd.Load(fileName);
			else if(_force) xd.AppendChild(xd.CreateElement("Logs"));
			else {
				throw new IO.FileNotFoundException("logfile_not_found", fileName);
			}

			// root is the Logs element, either loaded from the file or just created.
			root = xd.FirstChild;
		}

		private void LogNotif(Notification n, String type){
			if(xd == null || root == null)
				throw new EltaNexException("not_initialized");

			// A log entry holds the text as its content, the id in attribute t, and type, from_id
			// and to_id only when they are set.
			XmlNode newLog = xd.CreateElement("log");
			newLog.AppendChild(xd.CreateTextNode(n.Text));

			XmlAttribute at = xd.CreateAttribute("t");
			at.Value = n.Id.ToString();
			newLog.Attributes.Append(at);

			if(!string.IsNullOrEmpty(type))
			{
				at = xd.CreateAttribute("type");
				at.Value = type;
				newLog.Attributes.Append(at);
			}

			if(n.FromId != Guid.Empty){
				at = xd.CreateAttribute("from_id");
				at.Value = n.FromId.ToString();
				newLog.Attributes.Append(at);
			}

			if(n.ToId != Guid.Empty){
				at = xd.CreateAttribute("to_id");
				at.Value = n.ToId.ToString();
				newLog.Attributes.Append(at);
			}
			lock(root){
				root.AppendChild(newLog);
				modified = true;
				// The file is saved on every logged notification, while root is locked.
				Save();
			}

			// Subscribers are raised after the save and outside the lock, with the notification as
			// the sender.
			if(ep != null) ep(n, EventArgs.Empty);
		}

		private void Save()
		{
			if(!modified) return;
			lock(root){
				String fileName = IO.Path.Combine(path, string.Format("{0:yyyy_MM_dd}",currentDate)+".xml");

				// if log file is empty, we erase it ...
				if(root.ChildNodes.Count == 0 && IO.File.Exists(fileName))
					FileHelper.SecureFileDelete(fileName);
				else
					xd.Save(fileName);
				modified = false;
			}
		}

		#region IDisposable
		void IDisposable.Dispose()
		{
			// Only loggers for other days drop their document; the cached logger for today stays
			// usable.
			if(this != currentLogger){
				xd = null;
				root = null;
			}
		}
		#endregion

		/// <summary>
		/// Saves today's logger and forgets it, so the next GetLogger call loads the file again.
		/// </summary>
		public static void Dispose()
		{
			if(currentLogger != null)
				currentLogger.Save();
			currentLogger = null;
		}

		#region INotificationService
		public static INotificationService NotificationService {
			get{
				return GetLogger(DateTime.Now);
			}
		}
		#endregion

		#region INotificationService Members

		private EventHandler ep;
		public event EventHandler Notify {
			// Synchronized accessors serialize handler changes on the delegate field that LogNotif
			// reads.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { ep += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { ep -= value; }
		}

		public IList<Notification> GetNotificationsAt(DateTime dt, bool useTime)
		{
			// The answer comes from the logger for dt, not from this instance.
			return GetLogger(dt).GetNotificationsAt(useTime);
		}

		private IList<Notification> GetNotificationsAt(bool useTime)
		{
			List<Notification> result = new List<Notification>();
			XmlNodeList nodes;
			lock(root){
				// Only the node selection is locked; the entries are then parsed from the returned
				// list.
				nodes = root.SelectNodes("log");
			}

			long t;
			String text;
			Guid fromId;
			Guid toId;
			XmlNode temp;
			foreach(XmlNode node in nodes){
				//notification id
				t = Int64.Parse(node.Attributes.GetNamedItem("t").Value);

				//notification text
				text = node.InnerText;

				//notification fromId
				temp = node.Attributes.GetNamedItem("from_id");
				if(temp != null) fromId = new Guid(temp.Value);
				else fromId = Guid.Empty;

				//notification toId
				temp = node.Attributes.GetNamedItem("to_id");
				if(temp != null) toId = new Guid(temp.Value);
				else toId = Guid.Empty;

				result.Add(new Notification(t, text, fromId, toId));
			}

			// The entries are read in file order and then reversed, so the most recently appended
			// entry comes first.
			result.Reverse();

			return result;
		}

		public void Log(Notification notif)
		{
			// Always writes through today's logger, whichever instance is called, and with no type
			// attribute.
			GetLogger().LogNotif(notif, string.Empty);
		}

		public void Delete(IList<Int64> notifIds)
		{
			if(notifIds == null) return;

			XmlNodeList nodes;
			lock(root){
				foreach(Int64 tstamp in notifIds){
					// Entries are matched on the text of attribute t, which holds the id written
					// by LogNotif.
					nodes = root.SelectNodes("log[@t='"+tstamp+"']");
					if(nodes.Count == 0)
						continue;

					foreach(XmlNode node in nodes)
						root.RemoveChild(node);

					modified = true;
				}
			}
			Save();
		}

		public void Clear()
		{
			lock(root){
				// RemoveAll empties the root, so the following Save deletes the day's file if one
				// exists.
				root.RemoveAll();
				modified = true;
			}
			Save();
		}

		#endregion
	}
}
