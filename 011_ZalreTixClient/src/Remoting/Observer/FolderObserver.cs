/*
 * Keeps the client cache current for folder events and passes them on to local subscribers,
 * following the document observer's pattern. HandleEvent first updates the ICacheManager from the
 * argument objects. It then switches on the event type to raise one of six C# events and, when a
 * notifier is set, show a message. Unlike the document observer, event types outside the list are
 * ignored rather than rejected, both in HandleEvent and when subscribing or unsubscribing.
 */
namespace ZalreTix.Client.Remoting.Observer
{
    using System;
    using System.Collections.Generic;

    using Remote;
    using Remote.Server;

    using Dto = Remote.Dto;
    using EventArgument = Remote.EventArgument;
    using ZalreTix.Client.PM;
    using ZalreTix.Client.UIAdapters;

    public class FolderObserver : IObserver
    {
        /// <summary>
        /// The six folder event types. HandleEvent, Subcribe2Event and Unsubcribe2Event each have a
        /// case for every one of them and do nothing for any other type.
        /// </summary>
        readonly EventType[] events = new[]
{ 
EventType.FolderCreatedOrModified, EventType.FolderDataChanged, EventType.FolderDeleted, EventType.FolderDestroyed, EventType.FolderMoved, EventType.FolderUndeleted
};
        readonly ICacheManager cm;
        /// <summary>
        /// May be null. In that case only the cache updates and the raising of events happen.
        /// </summary>
        readonly INotifier notifier;

        public FolderObserver(ICacheManager manager,INotifier notifier)
        {
            this.cm = manager;
            this.notifier = notifier;
        }

        #region Subcribe2Event

        /// <summary>
        /// Raised with this observer as sender and the remote argument object passed unchanged, so
        /// handlers cast it to the folder argument class they need.
        /// </summary>
        public event EventHandler FolderCreatedOrModified;
        public event EventHandler FolderDataChanged;
        public event EventHandler FolderDeleted;
        public event EventHandler FolderDestroyed;
        public event EventHandler FolderMoved;
        public event EventHandler FolderUndeleted;
        #endregion

        #region Observer

        /// <summary>
        /// Each raiser checks for subscribers first, since invoking an event that has no handlers
        /// would throw NullReferenceException.
        /// </summary>
        void OnFolderCreatedOrModified(EventArgs args)
        {
            if (FolderCreatedOrModified != null) this.FolderCreatedOrModified(this, args);
        }

        void OnFolderDataChanged(EventArgs args)
        {
            if (FolderDataChanged != null) this.FolderDataChanged(this, args);
        }

        void OnFolderDeleted(EventArgs args)
        {
            if (FolderDeleted != null) this.FolderDeleted(this, args);
        }

        void OnFolderDestroyed(EventArgs args)
        {
            if (FolderDestroyed != null) this.FolderDestroyed(this, args);
        }

        void OnFolderMoved(EventArgs args)
        {
            if (FolderMoved != null) this.FolderMoved(this, args);
        }

        void OnFolderUndeleted(EventArgs args)
        {
            if (FolderUndeleted != null) this.FolderUndeleted(this, args);
        }
        #endregion


        #region IObserver Members

        public IList<EventType> SupportedEventTypes
        {
            get { return events; }
        }

        /// <summary>
        /// The cache step comes first and is chosen by the runtime type of args. Subscribers and
        /// messages raised afterwards therefore see the updated folders in the cache.
        /// </summary>
        public void HandleEvent(EventType eventType, EventArgs args)
        {
            EventArgument.XFolderEventArgs fArgs = args as EventArgument.XFolderEventArgs;
            if (fArgs != null)
            {
                // Each folder is null-checked before it is cached, so partial arguments never pass
                // null to the cache.
                if (fArgs.Folder != null) cm.Update(fArgs.Folder);
                if (fArgs is EventArgument.XFolderCreateOrModifiedEventArgs)
                {
                    if ((fArgs as EventArgument.XFolderCreateOrModifiedEventArgs).Parent != null)
                        cm.Update((fArgs as EventArgument.XFolderCreateOrModifiedEventArgs).Parent);
                }
                else if (fArgs is EventArgument.XFolderMovedEventArgs)
                {
                    // For a move, both the moved child and its new parent folder are cached.
                    if ((fArgs as EventArgument.XFolderMovedEventArgs).Child != null)
                        cm.Update((fArgs as EventArgument.XFolderMovedEventArgs).Child);
                    if ((fArgs as EventArgument.XFolderMovedEventArgs).Destination != null)
                        cm.Update((fArgs as EventArgument.XFolderMovedEventArgs).Destination);
                }
            }

            // Document arguments that arrive here also update the cache with the document and its
            // folder. This is done without null checks.
            EventArgument.XDocumentEventArgs docArgs = args as EventArgument.XDocumentEventArgs;
            if (docArgs != null) { cm.Update(docArgs.Document); cm.Update(docArgs.Folder); }

            // There is no default case: an event type not listed only gets the cache step above
            // and then returns.
            switch (eventType)
            {
                case EventType.FolderCreatedOrModified:
                    OnFolderCreatedOrModified(args);
                    if (notifier != null)
                    {
                        // The creation, deletion, destruction and undeletion messages all need a
                        // folder in the arguments. Without one, the event is raised but nothing is
                        // shown.
                        if (fArgs != null && fArgs.Folder != null)
                        {
                            notifier.Notify("se_info", "folder_created", fArgs.Folder.Name, fArgs.Peer.Name);
                        }
                    }
                    break;
                case EventType.FolderDataChanged:
                    OnFolderDataChanged(args);
                    // The rename data comes from the data-changed subclass, which carries the old
                    // name next to the folder.
                    var older = args as EventArgument.XFolderDataChangedArgs;
                    if (notifier != null)
                    {
                        if (older != null)
                        {
                            // Notifies only when the name actually changed. For example, old
                            // "Specs" and new "Design" gives folder_name_modif with "Design"
                            // first, then "Specs". No peer name is passed.
                            if (older.Folder.Name != older.OldName)
                            {
                                notifier.Notify("se_info", "folder_name_modif", older.Folder.Name, older.OldName);
                            }
                        }
                    }
                    break;
                case EventType.FolderDeleted:
                    OnFolderDeleted(args);
                    if (notifier != null)
                    {
                        if (fArgs != null && fArgs.Folder != null)
                        {
                            notifier.Notify("se_info", "folder_del", fArgs.Folder.Name, fArgs.Peer.Name);
                        }
                    }
                    break;
                case EventType.FolderDestroyed:
                    OnFolderDestroyed(args);
                    if (notifier != null)
                    {
                        if (fArgs != null && fArgs.Folder != null)
                        {
                            // Destruction uses the same message key as deletion.
                            notifier.Notify("se_info", "folder_del", fArgs.Folder.Name, fArgs.Peer.Name);
                        }
                    }
                    break;
                case EventType.FolderMoved:
                    OnFolderMoved(args);
                    var folderMvArgs = args as EventArgument.XFolderMovedEventArgs;
                    if (notifier != null)
                    {
                        if (folderMvArgs != null)
                        {
                            // Moves reuse the rename message key. The values passed are the child
                            // name, the destination name and the peer name.
                            notifier.Notify("se_info", "folder_name_modif",
                                folderMvArgs.Child.Name, folderMvArgs.Destination.Name, folderMvArgs.Peer.Name);
                        }
                    }
                    break;
                case EventType.FolderUndeleted:
                    OnFolderUndeleted(args);
                   if (notifier != null)
                    {
                        if (fArgs != null && fArgs.Folder != null)
                        {
                            notifier.Notify("se_info", "folder_undel", fArgs.Folder.Name, fArgs.Peer.Name);
                        }
                    }
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Attaches evh to the matching folder event. Any other type is ignored without an
        /// exception.
        /// </summary>
        public void Subcribe2Event(EventType eventType, EventHandler evh)
        {
            switch (eventType)
            {
                case EventType.FolderCreatedOrModified:
                    FolderCreatedOrModified += evh;
                    break;
                case EventType.FolderDataChanged:
                    FolderDataChanged += evh;
                    break;
                case EventType.FolderDeleted:
                    FolderDeleted += evh;
                    break;
                case EventType.FolderDestroyed:
                    FolderDestroyed += evh;
                    break;
                case EventType.FolderMoved:
                    FolderMoved += evh;
                    break;
                case EventType.FolderUndeleted:
                    FolderUndeleted += evh;
                    break;
            }
        }

        /// <summary>
        /// Uses the same mapping as Subcribe2Event. Unknown types, and handlers that were never
        /// added, are both no-ops.
        /// </summary>
        public void Unsubcribe2Event(EventType eventType, EventHandler evh)
        {
            switch (eventType)
            {
                case EventType.FolderCreatedOrModified:
                    FolderCreatedOrModified -= evh;
                    break;
                case EventType.FolderDataChanged:
                    FolderDataChanged -= evh;
                    break;
                case EventType.FolderDeleted:
                    FolderDeleted -= evh;
                    break;
                case EventType.FolderDestroyed:
                    FolderDestroyed -= evh;
                    break;
                case EventType.FolderMoved:
                    FolderMoved -= evh;
                    break;
                case EventType.FolderUndeleted:
                    FolderUndeleted -= evh;
                    break;
            }
        }

    }
}
