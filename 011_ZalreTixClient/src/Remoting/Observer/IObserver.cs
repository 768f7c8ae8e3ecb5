using System;
using System.Collections.Generic;
using System.Linq;
using ZalreTix.Remote.Server;

namespace ZalreTix.Client.Remoting.Observer
{
    /// <summary>
    /// An observer interface
    /// </summary>
    public interface IObserver
    {
        /// <summary>
        /// Get the list of event the observer is ready to care about
        /// </summary>
        IList<EventType> SupportedEventTypes { get; }

        /// <summary>
        /// This is a method called when the client receive a subscribed event
        /// </summary>
        /// <param name="eventType">The event type</param>
        /// <param name="args">The argument</param>
        void HandleEvent(EventType eventType, EventArgs args);
        /// <summary>
        /// subscribe to an event
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="evh"></param>
        void Subcribe2Event(EventType eventType, EventHandler evh);
        /// <summary>
        /// unsubscribe from an event
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="evh"></param>
        void Unsubcribe2Event(EventType eventType, EventHandler evh);
    }

    
}
