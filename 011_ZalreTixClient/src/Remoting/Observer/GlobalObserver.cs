/*
 * Turns server status notices about startup, passwords, firewall blocking, licensing, expiry,
 * validation and shutdown into ordinary .NET events that client code can subscribe to by
 * EventType. SupportedEventTypes lists the twelve kinds this observer accepts. HandleEvent
 * switches on the kind and calls the matching protected On* method, which raises the event only if
 * it has subscribers. Subcribe2Event and Unsubcribe2Event use the same mapping to add or remove a
 * handler. LicenseRequired and EVT_USER_TRIAL_NERROR_INSTALL share one event, so the twelve kinds
 * feed eleven events. The only state kept is the events' handler lists.
 */
using System;
using System.Collections.Generic;
using ZalreTix.Remote.Server;
// ReSharper disable InconsistentNaming
// ReSharper disable RedundantDelegateCreation
namespace ZalreTix.Client.Remoting.Observer
{
    public class GlobalObserver : IObserver
    {
        /// <summary>
        /// Kinds this observer accepts. Each entry has a case in HandleEvent, Subcribe2Event and
        /// Unsubcribe2Event. An entry added here without those cases makes all three throw
        /// NotSupportedException.
        /// </summary>
        private readonly EventType[] events =
        {
            EventType.WorkingDirectoryNotFound
            , EventType.PasswordRequired
            , EventType.WrongPassword
            , EventType.FireWallBlock
            , EventType.StartUpComplete
            , EventType.ServerIsClosing
            , EventType.StartUpCompleteExpiresIn
            , EventType.HasExpired
            , EventType.InvalidState
            , EventType.LicenseRequired
            , EventType.EVT_USER_TRIAL_NERROR_INSTALL
            , EventType.ValidationSuccess
        };

        #region IObserver Members

        public IList<EventType> SupportedEventTypes
        {
            // Returns the array itself, not a copy. Through IList a caller can overwrite entries,
            // but Add and Remove throw because an array has a fixed size.
            get { return events; }
        }

        /// <summary>
        /// Passes args through unchanged and unchecked, so subscribers must cast to whatever
        /// argument type the server sent for that kind. If an event has no subscribers, the call
        /// does nothing.
        /// </summary>
        public void HandleEvent(EventType eventType, EventArgs args)
        {
            switch (eventType)
            {
                case EventType.ValidationSuccess:
                    OnValidationSuccess(args);
                    break;
                // Both kinds raise the same LicenseRequired event. Subscribers can tell them apart
                // only by what args carries.
                case EventType.LicenseRequired:
                case EventType.EVT_USER_TRIAL_NERROR_INSTALL:
                    OnLicenseRequired(args);
                    break;
                case EventType.InvalidState:
                    OnInvalidState(args);
                    break;
                case EventType.HasExpired:
                    OnHasExpired(args);
                    break;
                case EventType.StartUpCompleteExpiresIn:
                    OnStartUpCompleteExpiresIn(args);
                    break;
                case EventType.WorkingDirectoryNotFound:
                    OnWorkingDirectoryNotFound(args);
                    break;
                case EventType.PasswordRequired:
                    OnPasswordRequired(args);
                    break;
                case EventType.WrongPassword:
                    OnWrongPassword(args);
                    break;
                case EventType.FireWallBlock:
                    OnFireWallBlock(args);
                    break;
                case EventType.StartUpComplete:
                    OnStartUpComplete(args);
                    break;
                case EventType.ServerIsClosing:
                    OnServerClosing(args);
                    break;
                // Any kind not in the events array ends here instead of being ignored.
                default:
                    throw new NotSupportedException();
            }

        }

        /// <summary>
        /// Follows delegate combine rules, so adding the same handler twice makes it run twice per
        /// event. Because the two licence kinds map to one event, subscribing one handler to both
        /// kinds also makes it run twice.
        /// </summary>
        public void Subcribe2Event(EventType eventType, EventHandler evh)
        {
            switch (eventType)
            {
                case EventType.ValidationSuccess:
                    ValidationSuccess += evh;
                    break;
                case EventType.LicenseRequired:
                case EventType.EVT_USER_TRIAL_NERROR_INSTALL:
                    LicenseRequired += evh;
                    break;
                case EventType.InvalidState:
                    InvalidState += evh;
                    break;
                case EventType.HasExpired:
                    HasExpired += evh;
                    break;
                case EventType.StartUpCompleteExpiresIn:
                    StartUpCompleteExpiresIn += evh;
                    break;
                case EventType.WorkingDirectoryNotFound:
                    WorkingDirectoryNotFound += evh;
                    break;
                case EventType.PasswordRequired:
                    PasswordRequired += evh;
                    break;
                case EventType.WrongPassword:
                    WrongPassword += evh;
                    break;
                case EventType.FireWallBlock:
                    FireWallBlock += evh;
                    break;
                // The StartUpComplete kind maps to the event named StartUpCompleted, with a
                // trailing "d".
                case EventType.StartUpComplete:
                    StartUpCompleted += evh;
                    break;
                case EventType.ServerIsClosing:
                    ServerIsClosing += evh;
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Removing a handler that was never added leaves the event unchanged. If a handler was
        /// added more than once, each call removes one occurrence.
        /// </summary>
        public void Unsubcribe2Event(EventType eventType, EventHandler evh)
        {
            switch (eventType)
            {
                case EventType.ValidationSuccess:
                    ValidationSuccess -= evh;
                    break;
                case EventType.LicenseRequired:
                case EventType.EVT_USER_TRIAL_NERROR_INSTALL:
                    LicenseRequired -= evh;
                    break;
                case EventType.InvalidState:
                    InvalidState -= evh;
                    break;
                case EventType.HasExpired:
                    HasExpired -= evh;
                    break;
                case EventType.StartUpCompleteExpiresIn:
                    StartUpCompleteExpiresIn -= evh;
                    break;
                case EventType.WorkingDirectoryNotFound:
                    WorkingDirectoryNotFound -= evh;
                    break;
                case EventType.PasswordRequired:
                    PasswordRequired -= evh;
                    break;
                case EventType.WrongPassword:
                    WrongPassword -= evh;
                    break;
                case EventType.FireWallBlock:
                    FireWallBlock -= evh;
                    break;
                case EventType.StartUpComplete:
                    StartUpCompleted -= evh;
                    break;
                case EventType.ServerIsClosing:
                    ServerIsClosing -= evh;
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Every event below is raised with this observer as sender and the unmodified server args.
        /// </summary>
        public event EventHandler ValidationSuccess;

        public event EventHandler LicenseRequired;

        public event EventHandler StartUpCompleteExpiresIn;

        public event EventHandler InvalidState;

        public event EventHandler HasExpired;

        public event EventHandler WorkingDirectoryNotFound;

        public event EventHandler PasswordRequired;

        public event EventHandler WrongPassword;

        public event EventHandler FireWallBlock;

        public event EventHandler StartUpCompleted;

        public event EventHandler ServerIsClosing;
        #endregion

        /// <summary>
        /// Each On* raiser is protected virtual, so a subclass can override it to intercept or
        /// reshape one kind while HandleEvent's routing stays unchanged.
        /// </summary>
        protected virtual void OnValidationSuccess(EventArgs args)
        {
            // With no subscribers the delegate is null, and the notice is dropped silently.
            if (ValidationSuccess != null)
                ValidationSuccess(this, args);
        }

        protected virtual void OnStartUpCompleteExpiresIn(EventArgs args)
        {
            if (StartUpCompleteExpiresIn != null)
                StartUpCompleteExpiresIn(this, args);
        }

        protected virtual void OnHasExpired(EventArgs args)
        {
            if (HasExpired != null)
                HasExpired(this, args);
        }

        protected virtual void OnInvalidState(EventArgs args)
        {
            if (InvalidState != null)
                InvalidState(this, args);

        }

        protected virtual void OnServerClosing(EventArgs args)
        {
            if (ServerIsClosing != null)
                ServerIsClosing(this, args);
        }

        protected virtual void OnStartUpComplete(EventArgs args)
        {
            if (StartUpCompleted != null)
                StartUpCompleted(this, args);
        }

        /// <summary>
        /// Reached for both LicenseRequired and EVT_USER_TRIAL_NERROR_INSTALL.
        /// </summary>
        protected virtual void OnLicenseRequired(EventArgs args)
        {
            if (LicenseRequired != null)
                LicenseRequired(this, args);
        }

        protected virtual void OnFireWallBlock(EventArgs args)
        {
            if (FireWallBlock != null)
                FireWallBlock(this, args);
        }

        protected virtual void OnPasswordRequired(EventArgs args)
        {
            if (PasswordRequired != null)
                PasswordRequired(this, args);
        }

        protected virtual void OnWrongPassword(EventArgs args)
        {
            if (WrongPassword != null)
                WrongPassword(this, args);
        }

        protected virtual void OnWorkingDirectoryNotFound(EventArgs args)
        {
            if (WorkingDirectoryNotFound != null)
                WorkingDirectoryNotFound(this, args);
        }


    }
}
