using System;
using System.Collections.Generic;

using ZalreTix.Remote.Server;

namespace ZalreTix.Common.Plugin
{
    /// <summary>
    /// Describes a strongly typed Event Listener which is registered on the server.
    /// </summary>
    public interface IEventListener
    {
        /// <summary>
        /// Expose the events types this listener listen for.
        /// </summary>
        IList<EventType> EventsListened { get; }

        /// <summary>
        /// Invoked when an event is raised at the server level.
        /// </summary>
        /// <param name="et">the type of the occured event</param>
        /// <param name="args">event arguments</param>
        void OnEventRaised(EventType et, EventArgs args);
    }
}
