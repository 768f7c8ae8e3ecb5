/*
 * Keeps a client-side cache in step with document, release and progress events that arrive from
 * the remote side. It then passes each event on to local subscribers and, for most kinds, shows a
 * message to the user. HandleEvent is the single entry point. It first writes whatever documents,
 * releases and conflicts the argument object carries into the ICacheManager. It then switches on
 * the event type to raise the matching C# event and call the INotifier. Callers attach handlers
 * through Subcribe2Event and detach them through Unsubcribe2Event, which route each EventType to
 * one event field.
 */
namespace ZalreTix.Client.Remoting.Observer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ZalreTix.Remote;
    using ZalreTix.Remote.Server;

    using Dto = ZalreTix.Remote.Dto;
    using EventArgument = ZalreTix.Remote.EventArgument;
    using System.Runtime.Remoting.Lifetime;
    using ZalreTix.Client.UIAdapters;
    using ZalreTix.Client.PM;

    public class DocumentObserver : IObserver
    {
        /// <summary>
        /// The fifteen event types this observer reports through SupportedEventTypes. The list
        /// matches the cases of HandleEvent, Subcribe2Event and Unsubcribe2Event one for one. A
        /// type added here therefore needs a case in all three switches; otherwise HandleEvent
        /// throws NotSupportedException for it and subscribing throws InvalidOperationException.
        /// </summary>
        private readonly EventType[] events = new[]
        {
            EventType.ProgressChanged, EventType.DocumentCheckedIn, EventType.DocumentConflictsFound,
            EventType.DocumentCreatedOrModified, EventType.DocumentDataChanged, EventType.DocumentDeleted,
            EventType.ReleaseChanged, EventType.ReleaseDeleted, EventType.ReleaseReused, EventType.DocumentIndexed,
            EventType.DocumentUndeleted, EventType.DocumentCheckedOut, EventType.DocumentMoved, EventType.DocumentDestroyed,
            EventType.DocumentCheckedOutCancelled,
        };

        /// <summary>
        /// Cache that HandleEvent fills from event arguments before any subscriber runs. The
        /// DocumentDataChanged case also reads peers back from it to name the user who made the
        /// change.
        /// </summary>
        readonly ICacheManager cm;
        /// <summary>
        /// May be null. When it is, events are still raised and the cache is still updated, but no
        /// message is ever shown; each notifying case tests it first.
        /// </summary>
        private readonly INotifier notifier;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentObserver"/> class.
        /// </summary>
        /// <param name="cacheManager"></param>
        public DocumentObserver(ICacheManager cacheManager, INotifier notifier)
        {
            // Neither argument is checked here. Only the notifier is tested for null later, so a
            // null cache manager fails on the first HandleEvent call.
            cm = cacheManager;
            this.notifier = notifier;
        }

        #region IObserver Members

        /// <summary>
        /// Returns the events array itself rather than a copy. Because it is an array, the IList is
        /// fixed-size, so calling Add or Remove on it throws NotSupportedException.
        /// </summary>
        public IList<EventType> SupportedEventTypes
        {
            get { return this.events; }
        }

        /// <summary>
        /// Works in two steps. The cache update comes first so that subscribers and the notifier,
        /// called from the switch below, read the new state from the cache. That first step chooses
        /// by the runtime type of args, not by eventType, so a given argument class is cached the
        /// same way whatever event carried it.
        /// </summary>
        public void HandleEvent(EventType eventType, EventArgs args)
        {
            // Null when args is not a document event argument. Every notification below tests it
            // or a cast of it before reading Document or Peer.
            EventArgument.XDocumentEventArgs docArg = args as EventArgument.XDocumentEventArgs;
            if (docArg != null)
            {
                // Every document event argument has its document cached. The checked-in/out
                // subclass and the conflicts subclass also carry a release, and the conflicts
                // subclass carries the conflict set as well.
                cm.Update(docArg.Document);
                if (docArg is EventArgument.XDocumentCheckedInOutArgs)
                {
                    cm.Update((docArg as EventArgument.XDocumentCheckedInOutArgs).Release);
                }
                else if (docArg is EventArgument.XDocumentConflictsFoundArgs)
                {
                    cm.Update((docArg as EventArgument.XDocumentConflictsFoundArgs).Release);
                    cm.Update((docArg as EventArgument.XDocumentConflictsFoundArgs).Conflicts);
                }
            }
            else if (args is EventArgument.XReleaseChangedArgs)
            {
                cm.Update((args as EventArgument.XReleaseChangedArgs).Release);
            }
            else if (args is Dto.XIndexNotifyArgs)
            {
                cm.Update((args as Dto.XIndexNotifyArgs).Release);
                cm.Update((args as Dto.XIndexNotifyArgs).Document);
            }

            // Second step: raise the event and notify. A type with no case reaches default and
            // throws NotSupportedException, but only after the cache step above has already run.
            switch (eventType)
            {
                // Each case raises its event before notifying. Subscribers therefore run even when
                // the notifier is absent or the arguments do not suit a message.
                case EventType.DocumentDestroyed:
                    OnDocumentDestroyed(args);

                    if (notifier != null)
                    {
                        // This case also requires a peer before notifying. Without one, the event
                        // is still raised but no message is shown.
                        if (docArg != null && docArg.Peer != null)
                        {
                            notifier.Notify("se_info", "doc_del", docArg.Document.Name, docArg.Peer.Name);
                        }
                    }
                    break;
                case EventType.DocumentMoved:
                    OnDocumentMoved(args);
                    if (notifier != null)
                    {
                        // The move message needs the destination, which only the moved-event
                        // subclass carries. Any other argument type skips the message, though
                        // subscribers have already been called.
                        var DocMovdArgs = docArg as EventArgument.XDocumentMovedEventArgs;
                        if (DocMovdArgs != null)
                        {
                            // Notify arguments are the title key, the message key, the document
                            // name before the move, the destination name and the name of the peer
                            // that made the move.
                            notifier.Notify("se_info", "doc_moveto",
                                            DocMovdArgs.Document.Name, //from
                                            DocMovdArgs.Destination.Name,//to
                                            DocMovdArgs.Peer.Name);
                        }
                    }
                    break;

                case EventType.DocumentUndeleted:
                    OnDocumentUndeleted(args);
                    if (notifier != null)
                    {
                        if (docArg != null)
                        {
                            notifier.Notify("se_info", "doc_undel", docArg.Document.Name, docArg.Peer.Name);
                        }
                    }
                    break;
                // Index, release-reuse, release-deletion and release-change events are only passed
                // to subscribers; no message is shown for them.
                case EventType.DocumentIndexed:
                    OnDocumentIndexed(args);
                    break;
                case EventType.ReleaseReused:
                    OnReleaseReused(args);
                    break;
                case EventType.ReleaseDeleted:
                    OnReleaseDeleted(args);
                    break;
                case EventType.DocumentDeleted:
                    OnDocumentDeleted(args);
                    if (notifier != null)
                    {
                        if (docArg != null)
                        {
                            notifier.Notify("se_info", "doc_del", docArg.Document.Name, docArg.Peer.Name);
                        }
                    }
                    break;
                case EventType.ProgressChanged:
                    // Subscribers of this event are called only when args is a progress argument,
                    // whose document is cached first. Any other argument type for this event is
                    // dropped with no event raised.
                    EventArgument.XProgressEventArgs actProArgs = args as EventArgument.XProgressEventArgs;
                    if (actProArgs != null)
                    {
                        cm.Update(actProArgs.Document);
                        OnProgressEvent(args);
                    }
                    break;
                case EventType.ReleaseChanged:
                    OnReleaseChanged(args);
                    break;
                case EventType.DocumentCheckedIn:
                    OnDocumentCheckedIn(args);
                    if (notifier != null)
                    {
                        if (docArg != null)
                        {
                            // The check-in and check-out messages add the Message text from the
                            // arguments as a further value after the peer name.
                            notifier.Notify("se_info", "doc_checkin", docArg.Document.Name, docArg.Peer.Name, docArg.Message);
                        }
                    }
                    break;
                case EventType.DocumentCheckedOutCancelled:
                    OnDocumentCheckedOutCancelled(args);
                    break;
                case EventType.DocumentCheckedOut:
                    OnDocumentCheckedOut(args);
                    if (notifier != null)
                    {
                        if (docArg != null)
                        {
                            notifier.Notify("se_info", "doc_checkout", docArg.Document.Name, docArg.Peer.Name, docArg.Message);
                        }
                    }
                    break;
                case EventType.DocumentConflictsFound:
                    OnDocumentConflictsFound(args);
                    if (notifier != null)
                    {
                        if (docArg != null)
                        {
                            // Conflicts use an alert title key instead of the info key. Only the
                            // document name is passed, without the peer.
                            notifier.Notify("Title.MessageBox.Alert", "doc_conflit", docArg.Document.Name);
                        }
                    }
                    break;
                case EventType.DocumentCreatedOrModified:
                    OnDocumentCreatedOrModified(args);
                    if (notifier != null)
                    {
                        if (docArg != null)
                        {
                            notifier.Notify("se_info", "doc_created", docArg.Document.Name, docArg.Peer.Name);
                        }
                    }
                    break;
                case EventType.DocumentDataChanged:
                    OnDocumentDataChanged(args);
                    if (notifier != null)
                    {
                        if (docArg != null)
                        {
                            // For this event, Message is read as the document's previous name.
                            var oldName = docArg.Message;
                            // Notifies only on a real rename. For example, Message "draft.txt"
                            // with a current name of "final.txt" gives doc_name_change with
                            // "draft.txt", "final.txt" and the modifier's name. An equal or empty
                            // old name shows nothing.
                            if (docArg.Document.Name != oldName && !string.IsNullOrEmpty(oldName))
                            {
                                // The modifier is looked up in the cache by ModifierId. If the
                                // entry is missing or is not an XPeer, "???" is shown in place of
                                // the name.
                                var p = cm.Get(CacheType.Peer, docArg.Document.ModifierId) as Dto.XPeer;
                                notifier.Notify("se_info", "doc_name_change", oldName, docArg.Document.Name, p == null ? "???" : p.Name);
                            }
                        }
                    }
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        #endregion

        /// <summary>
        /// Adds evh to the event that matches eventType. ProgressChanged is the one type whose
        /// event field has a different name, ProgressEvent. Any type outside the fifteen listed
        /// throws InvalidOperationException, and nothing is attached.
        /// </summary>
        public void Subcribe2Event(EventType eventType, EventHandler evh)
        {
            switch (eventType)
            {
                case EventType.DocumentDestroyed:
                    DocumentDestroyed += evh;
                    break;
                case EventType.DocumentMoved:
                    DocumentMoved += evh;
                    break;
                case EventType.DocumentCheckedOut:
                    DocumentCheckedOut += evh;
                    break;
                case EventType.DocumentUndeleted:
                    DocumentUndeleted += evh;
                    break;
                case EventType.DocumentIndexed:
                    DocumentIndexed += evh;
                    break;
                case EventType.ReleaseReused:
                    ReleaseReused += evh;
                    break;
                case EventType.ReleaseDeleted:
                    ReleaseDeleted += evh;
                    break;
                case EventType.ReleaseChanged:
                    ReleaseChanged += evh;
                    break;
                case EventType.DocumentDeleted:
                    DocumentDeleted += evh;
                    break;
                case EventType.DocumentCheckedOutCancelled:
                    DocumentCheckedOutCancelled += evh;
                    break;
                case EventType.DocumentCheckedIn:
                    DocumentCheckedIn += evh;
                    break;
                case EventType.DocumentConflictsFound:
                    DocumentConflictsFound += evh;
                    break;
                case EventType.DocumentCreatedOrModified:
                    DocumentCreatedOrModified += evh;
                    break;
                case EventType.DocumentDataChanged:
                    DocumentDataChanged += evh;
                    break;
                case EventType.ProgressChanged:
                    ProgressEvent += evh;
                    break;
                default:
                    throw new InvalidOperationException("DocumentObserver Subcribe2Event");
            }
        }

        /// <summary>
        /// Uses the same mapping as Subcribe2Event, and unknown types throw in the same way.
        /// Removing a handler that was never added leaves the event unchanged, as C# delegate
        /// removal does.
        /// </summary>
        public void Unsubcribe2Event(EventType eventType, EventHandler evh)
        {
            switch (eventType)
            {
                case EventType.DocumentDestroyed:
                    DocumentDestroyed -= evh;
                    break;
                case EventType.DocumentMoved:
                    DocumentMoved -= evh;
                    break;
                case EventType.DocumentCheckedOut:
                    DocumentCheckedOut -= evh;
                    break;
                case EventType.DocumentUndeleted:
                    DocumentUndeleted -= evh;
                    break;
                case EventType.DocumentIndexed:
                    DocumentIndexed -= evh;
                    break;
                case EventType.ReleaseReused:
                    ReleaseReused -= evh;
                    break;
                case EventType.ReleaseDeleted:
                    ReleaseDeleted -= evh;
                    break;
                case EventType.ReleaseChanged:
                    ReleaseChanged -= evh;
                    break;
                case EventType.DocumentDeleted:
                    DocumentDeleted -= evh;
                    break;
                case EventType.DocumentCheckedOutCancelled:
                    DocumentCheckedOutCancelled -= evh;
                    break;
                case EventType.DocumentCheckedIn:
                    DocumentCheckedIn -= evh;
                    break;
                case EventType.DocumentConflictsFound:
                    DocumentConflictsFound -= evh;
                    break;
                case EventType.DocumentCreatedOrModified:
                    DocumentCreatedOrModified -= evh;
                    break;
                case EventType.DocumentDataChanged:
                    DocumentDataChanged -= evh;
                    break;
                case EventType.ProgressChanged:
                    ProgressEvent -= evh;
                    break;
                default:
                    throw new InvalidOperationException("DocumentObserver Subcribe2Event");
            }
        }

        #region Subcribe2Event

        /// <summary>
        /// One event per supported type. HandleEvent raises each with this observer as sender and
        /// the original remote argument object as EventArgs, so handlers must cast it to the
        /// specific argument class they expect.
        /// </summary>
        public event EventHandler DocumentDestroyed;
        public event EventHandler DocumentUndeleted;
        public event EventHandler DocumentIndexed;
        public event EventHandler ReleaseChanged;
        public event EventHandler DocumentCheckedIn;
        public event EventHandler DocumentCheckedOut;
        public event EventHandler DocumentConflictsFound;
        public event EventHandler DocumentCreatedOrModified;
        public event EventHandler DocumentDataChanged;
        public event EventHandler DocumentMoved;
        public event EventHandler ProgressEvent;
        public event EventHandler DocumentDeleted;
        public event EventHandler ReleaseDeleted;
        public event EventHandler ReleaseReused;
        public event EventHandler DocumentCheckedOutCancelled;
        #endregion

        #region Observer

        /// <summary>
        /// Each raiser invokes its event only when it has at least one handler, because invoking a
        /// null delegate would throw NullReferenceException.
        /// </summary>
        void OnDocumentCheckedOutCancelled(EventArgs args)
        {
            if (DocumentCheckedOutCancelled != null) this.DocumentCheckedOutCancelled(this, args);
        }

        void OnReleaseReused(EventArgs args)
        {
            if (ReleaseReused != null) this.ReleaseReused(this, args);
        }

        void OnDocumentMoved(EventArgs args)
        {
            if (DocumentMoved != null) this.DocumentMoved(this, args);
        }

        void OnDocumentUndeleted(EventArgs args)
        {
            if (DocumentUndeleted != null) this.DocumentUndeleted(this, args);
        }

        void OnDocumentIndexed(EventArgs args)
        {
            if (DocumentIndexed != null) this.DocumentIndexed(this, args);
        }

        void OnReleaseDeleted(EventArgs args)
        {
            if (ReleaseDeleted != null) this.ReleaseDeleted(this, args);
        }

        void OnReleaseChanged(EventArgs args)
        {
            if (ReleaseChanged != null) this.ReleaseChanged(this, args);
        }

        void OnDocumentDeleted(EventArgs args)
        {
            if (DocumentDeleted != null) this.DocumentDeleted(this, args);
        }

        void OnProgressEvent(EventArgs args)
        {
            if (ProgressEvent != null) this.ProgressEvent(this, args);
        }

        void OnDocumentCheckedOut(EventArgs args)
        {
            if (DocumentCheckedOut != null) this.DocumentCheckedOut(this, args);
        }

        void OnDocumentDestroyed(EventArgs args)
        {
            if (DocumentDestroyed != null) this.DocumentDestroyed(this, args);
        }

        void OnDocumentCheckedIn(EventArgs args)
        {
            if (DocumentCheckedIn != null) this.DocumentCheckedIn(this, args);
        }

        void OnDocumentConflictsFound(EventArgs args)
        {
            if (DocumentConflictsFound != null) this.DocumentConflictsFound(this, args);
        }

        void OnDocumentCreatedOrModified(EventArgs args)
        {
            if (DocumentCreatedOrModified != null) this.DocumentCreatedOrModified(this, args);
        }

        void OnDocumentDataChanged(EventArgs args)
        {
            if (DocumentDataChanged != null) this.DocumentDataChanged(this, args);
        }
        #endregion
    }
}
