/*
 * Exposes three network-related server notices as .NET events: connectivity changes, network
 * changes and relay licence rejection. HandleEvent, Subcribe2Event and Unsubcribe2Event all switch
 * on the same three kinds and throw NotSupportedException for any other kind. Connectivity changes
 * reach subscribers only when their args are ConnectivityEventArgs. The other two kinds are
 * forwarded unchanged.
 */
using System;
using System.Collections.Generic;
using ZalreTix.Common.Network;
using ZalreTix.Remote.Server;
// ReSharper disable InconsistentNaming

namespace ZalreTix.Client.Remoting.Observer
{
    public class NetworkObserver : IObserver
    {
        /// <summary>
        /// Each entry has a case in all three switches below. Adding a kind here also needs an
        /// event and those cases.
        /// </summary>
        private readonly EventType[] events = new[]
                                      {
                                              EventType.ConnectivityChanged
                                              ,EventType.NetworkChanged,
                                              EventType.RelayLicenseRejected
                                      };

        #region Events

        public event EventHandler ConnectivityChanged;

        public event EventHandler NetworkChanged;
        public event EventHandler RelayLicenseRejected;

        #endregion

        #region EventHandlers
        /// <summary>
        /// Any other argument type arriving for this kind is dropped without raising, so
        /// subscribers can cast args to ConnectivityEventArgs.
        /// </summary>
        private void OnConnectivityChanged(EventArgs args)
        {
            //ignore NetWorkAvailabilytyChangedEventArgs in current model.
            if (args is ConnectivityEventArgs)
                if (ConnectivityChanged != null)
                    ConnectivityChanged(this, args);
        }

        private void OnNetworkChanged(EventArgs args)
        {
            if (NetworkChanged != null)
                NetworkChanged(this, args);
        }

        #endregion

        #region IInitialize Members

        public IList<EventType> SupportedEventTypes
        {
            get { return events; }
        }

        /// <summary>
        /// Args for network changes and relay rejections are passed on without any type check.
        /// </summary>
        public void HandleEvent(EventType eventType, EventArgs args)
        {
            switch (eventType)
            {
                case EventType.ConnectivityChanged:
                    OnConnectivityChanged(args);
                    break;
                case EventType.NetworkChanged:
                    OnNetworkChanged(args);
                    break;
                case EventType.RelayLicenseRejected:
                    this.OnRelayLicenseRejected(args);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// With no subscribers the rejection is dropped silently.
        /// </summary>
        private void OnRelayLicenseRejected(EventArgs args)
        {
            if (RelayLicenseRejected != null)
                RelayLicenseRejected(this, args);
        }


        /// <summary>
        /// Delegate combine rules apply, so adding the same handler twice makes it run twice.
        /// </summary>
        public void Subcribe2Event(EventType eventType, EventHandler evh)
        {
            switch (eventType)
            {
                case EventType.ConnectivityChanged:
                    ConnectivityChanged += evh;
                    break;
                case EventType.NetworkChanged:
                    NetworkChanged += evh;
                    break;
                case EventType.RelayLicenseRejected:
                    RelayLicenseRejected += evh;
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Removing a handler that is not attached leaves the event unchanged.
        /// </summary>
        public void Unsubcribe2Event(EventType eventType, EventHandler evh)
        {
            switch (eventType)
            {
                case EventType.ConnectivityChanged:
                    ConnectivityChanged -= evh;
                    break;
                case EventType.NetworkChanged:
                    NetworkChanged -= evh;
                    break;
                case EventType.RelayLicenseRejected:
                    RelayLicenseRejected -= evh;
                    break;
                default:
                    throw new NotSupportedException();
            }

        }

        #endregion
    }
}
