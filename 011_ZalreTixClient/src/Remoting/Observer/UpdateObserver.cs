/*
 * Forwards the server's new-client-update event to subscribers of UpdateAvailable;
 * NewClientUpdateAvailable is its only supported type, and HandleEvent and both subscription
 * methods throw NotSupportedException for any other.
 */
using System;
using System.Collections.Generic;
using ZalreTix.Remote.Server;
using ZalreTix.Remote.EventArgument;

namespace ZalreTix.Client.Remoting.Observer
{
	public class UpdateObserver : IObserver
	{
		public event EventHandler UpdateAvailable;
		/// <summary>
		/// Overridable by subclasses; does nothing when no handler is attached.
		/// </summary>
		protected virtual void OnUpdateAvailable(EventArgs args)
		{
			if (UpdateAvailable != null)
				UpdateAvailable(this, args);
		}

		private readonly EventType[] events = 
		{
			EventType.NewClientUpdateAvailable,
		};
		public IList<EventType> SupportedEventTypes
		{
			get { return events; }
		}

		public void HandleEvent(EventType eventType, EventArgs args)
		{
			switch (eventType)
			{
				case EventType.NewClientUpdateAvailable:
					// args is passed on without a type or null check, unlike the peer observer's
					// raisers.
					this.OnUpdateAvailable(args);
					break;

				default:
					throw new NotSupportedException();
			}
		}

		public void Subcribe2Event(EventType eventType, EventHandler evh)
		{
			switch (eventType)
			{
				case EventType.NewClientUpdateAvailable:
					UpdateAvailable += evh;
					break;

				default:
					throw new NotSupportedException();
			}
		}

		public void Unsubcribe2Event(EventType eventType, EventHandler evh)
		{
			switch (eventType)
			{
				case EventType.NewClientUpdateAvailable:
					UpdateAvailable -= evh;
					break;

				default:
					throw new NotSupportedException();
			}
		}
	}
}
