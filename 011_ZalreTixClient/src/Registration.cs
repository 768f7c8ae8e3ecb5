/*
 * Registers this client with a remote server through .NET Remoting and turns the server's
 * callbacks on a ClientObserver into events raised by Registration. The constructor creates the
 * observer and wires its events. Start then registers the observer object directly through the
 * RemoteServerProxy singleton, with retries. Start2 instead publishes the observer on an IPC
 * channel and registers its URL. The first start-up completion adds the peer, group, document,
 * folder and update observers and raises Registered. The flag m_started keeps that from happening
 * again until the server closes or registration fails.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using ZalreTix.Client.Remoting;
using ZalreTix.Remote.Server;
using ZalreTix.Client.Remoting.Observer;
using ZalreTix.Client.UIAdapters;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization.Formatters;

namespace ZalreTix.Client
{
	public class Registration
	{
		// Fields
		private const int RetryCounter = 3;

		private readonly Guid clientId;
		private readonly string clientName;

		private readonly ClientObserver clientObserver;

		private readonly INotifier notifier;

		private RemoteServerProxy proxy;

		/// <summary>
		/// Retries left for Connect, reset by Start and Start2. From 3, Connect makes at most four
		/// attempts: the first plus three retries, counting 3→2→1→0, before it reports failure.
		/// </summary>
		private int remaining = RetryCounter;
		/// <summary>
		/// 0 means not started and 1 means the post-start-up observers are registered. It is read
		/// and written only through Interlocked, so the check-and-set in RegisterEventsBeforeStart
		/// is atomic.
		/// </summary>
		private int m_started = 0;

		public Registration(Guid guid, string name, INotifier notifier)
		{
			clientId = guid;
			clientName = name;
			clientObserver = new ClientObserver(guid, name);

			clientObserver.RegisterObserver(new GlobalObserver());
			// Handlers are attached in the constructor, before Start or Start2 can register with
			// the server, so no start-up event arrives unhandled.
			clientObserver.Subcribe2Event(EventType.StartUpCompleted, new
				EventHandler(clientObserver_StartUpCompleted));
			clientObserver.Subcribe2Event(EventType.StartUpCompleteExpiresIn, new
				EventHandler(clientObserver_StartUpCompleteExpiresIn));
			clientObserver.Subcribe2Event(EventType.HasExpired, new
				EventHandler(clientObserver_HasExpired));
			clientObserver.Subcribe2Event(EventType.InvalidState, new
				EventHandler(clientObserver_InvalidState));
			clientObserver.Subcribe2Event(EventType.WrongPassWord,
				new EventHandler(client_WrongPassword));
			clientObserver.Subcribe2Event(EventType.WorkingDirectoryNotFound,
				new EventHandler(client_WorkingDirectoryNotFound));
			clientObserver.Subcribe2Event(EventType.ServerIsClosing,
				new EventHandler(client_ServerIsClosing));
			clientObserver.Subcribe2Event(EventType.LicenseRequired,
				new EventHandler(client_LicenseRequired));

			clientObserver.RegisterObserver(new NetworkObserver());
			clientObserver.Subcribe2Event(EventType.FireWallBlock,
				new EventHandler(client_FireWallBlock));
			clientObserver.Subcribe2Event(EventType.RelayLicenseRejected,
				new EventHandler(client_RelayLicenseRejected));

			// Kept only to pass to the observers created in RegisterEventsBeforeStart.
			this.notifier = notifier;
		}

		public ClientObserver ClientObserver
		{
			get { return clientObserver; }
		}

		public RemoteServerProxy Proxy
		{
			get { return proxy; }
		}

		~Registration()
		{
		}

		#region Events
		private void client_LicenseRequired(object sender, EventArgs e)
		{
			if (LicenseRequired != null)
				LicenseRequired(this, e);
		}

		private void client_WrongPassword(object sender, EventArgs e)
		{
			try
			{
				if (WrongPassWord != null)
					WrongPassWord(this, e);
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("!>WrongPassword : " + ex);
			}
		}

		private void client_WorkingDirectoryNotFound(object sender, EventArgs e)
		{
			try
			{
				// Unlike the other relays, this passes EventArgs.Empty rather than the incoming
				// arguments.
				if (WorkingDirectoryNotFound != null)
					WorkingDirectoryNotFound(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("!>WDNF : " + ex);
			}
		}

		private void client_ServerIsClosing(object sender, EventArgs e)
		{
			// Clearing the flag lets a later start-up completion register observers and raise
			// Registered again.
			System.Threading.Interlocked.Exchange(ref m_started, 0);

			try
			{
				if (IsClosing != null)
					IsClosing(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("!>SIC : " + ex);
			}
		}

		private void client_FireWallBlock(object sender, EventArgs e)
		{
			try
			{
				if (FireWallBlock != null)
					FireWallBlock(this, e);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("!>FWB : " + ex);
			}
		}

		private void client_RelayLicenseRejected(object sender, EventArgs e)
		{
			try
			{
				if (RelayLicenseRejected != null)
					RelayLicenseRejected(this, e);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("!>RLR : " + ex);
			}
		}
		#endregion Events

		/// <summary>
		/// Registers the observer object itself through the proxy, retrying with a one-second pause
		/// on each failure.
		/// </summary>
		public void Start()
		{
			remaining = RetryCounter;
			Connect();
		}

		public void Start2()
		{
			remaining = RetryCounter;
			Connect2();
		}

		#region Private Method
		private void Connect2()
		{
			// The port name is derived from the observer Id, so each client listens on its own IPC
			// port. The URL built at the end must match this name and the "ClientObserver" URI.
			string portName = "SE_" + clientObserver.Id;
			try
			{
				Hashtable tbl= new Hashtable();
				tbl["portName"] = portName;
				// This is done in this way to please CSSecurityPermission demands.
				tbl["exclusiveAddressUse"] = false;
				BinaryServerFormatterSinkProvider sinkproerder = new
					BinaryServerFormatterSinkProvider();
				// the server's calls on the observer carry serializable arguments only: the low filter
				sinkproerder.TypeFilterLevel = TypeFilterLevel.Low;

				System.Runtime.Remoting.Channels.Ipc.IpcChannel channel =
					new System.Runtime.Remoting.Channels.Ipc.IpcChannel(tbl, null, sinkproerder);
				// register without security
				ChannelServices.RegisterChannel(channel, false);
			}
			catch
			{ }
			RemotingServices.Marshal(clientObserver, "ClientObserver");

			proxy = RemoteServerProxy.Instance;
			// There is no retry here; an exception from Register reaches the caller of Start2, and
			// remaining goes unused.
			proxy.Register("ipc://" + portName + "/ClientObserver");
		}

		private void Connect()
		{
			try
			{
				// The proxy is assigned before Register in both connect paths, so it is set before
				// the observers built at start-up receive it.
				proxy = RemoteServerProxy.Instance;
				proxy.Register(clientObserver);
			}
			catch (Exception reEx)
			{
				if (remaining > 0)
				{
					remaining--;
					// Blocks the calling thread, so a client that keeps failing waits about three
					// seconds before RegistrationFailed.
					System.Threading.Thread.Sleep(1000);
					Connect();
				}
				else
				{
					OnRegistrationFailed(reEx);
				}
			}
		}

		private void OnRegistered(bool expiresIn)
		{
			if (Registered != null)
			{
				Registered(this, new RegistrationArgs(expiresIn));
			}
		}

		/// <summary>
		/// Resetting the flag allows a later Start to add the post-start-up observers afresh.
		/// </summary>
		private void OnRegistrationFailed(Exception ex)
		{
			System.Threading.Interlocked.Exchange(ref m_started, 0);
			if (RegistrationFailed != null)
			{
				RegistrationFailed(this, new RegistrationFailedArgs(ex));
			}
		}
		#endregion Ended

		#region Event Handles
		private void clientObserver_StartUpCompleteExpiresIn(object sender, EventArgs e)
		{
			RegisterEventsBeforeStart(true);
		}

		private void clientObserver_InvalidState(object sender, EventArgs e)
		{
			if (VersionInvalidState != null)
				VersionInvalidState(this, e);
		}

		private void clientObserver_HasExpired(object sender, EventArgs e)
		{
			if (VersionExpired != null)
				VersionExpired(this, e);
		}

		private void RegisterEventsBeforeStart(bool expiresIn)
		{
			// CompareExchange sets 1 only when the flag is 0, so a second StartUpCompleted or
			// StartUpCompleteExpiresIn adds nothing and raises no second Registered.
			if (System.Threading.Interlocked.CompareExchange(ref m_started, 1, 0) == 0)
			{
				clientObserver.RegisterObserver(new PeerObserver(proxy, notifier));
				clientObserver.RegisterObserver(new GroupObserver(proxy, notifier));
				clientObserver.RegisterObserver(new DocumentObserver(proxy, notifier));
				clientObserver.RegisterObserver(new FolderObserver(proxy, notifier));
				clientObserver.RegisterObserver(new UpdateObserver());

				// expiresIn is true only when start-up arrived as StartUpCompleteExpiresIn.
				OnRegistered(expiresIn);
			}
		}

		private void clientObserver_StartUpCompleted(object sender, EventArgs e)
		{
			RegisterEventsBeforeStart(false);
		}
		#endregion Event Handles

		// Events
		public event EventHandler Registered;

		public event EventHandler RelayLicenseRejected;

		public event EventHandler VersionExpired;

		public event EventHandler VersionInvalidState;

		public event EventHandler WorkingDirectoryNotFound;

		public event EventHandler WrongPassWord;

		public event EventHandler LicenseRequired;

		/// <summary>
		/// Raised with RegistrationFailedArgs holding the exception from the last connect attempt.
		/// </summary>
		public event EventHandler RegistrationFailed;

		public event EventHandler FireWallBlock;

		public event EventHandler IsClosing;
	}

	/// <summary>
	/// Tells Registered subscribers whether start-up completion came in its expiring form.
	/// </summary>
	public class RegistrationArgs : EventArgs
	{
		// Fields
		private readonly bool expiresIn;

		public bool ExpiresIn
		{
			get { return expiresIn; }
		}

		public RegistrationArgs(bool expiresIn)
		{
			this.expiresIn = expiresIn;
		}
	}

	public class RegistrationFailedArgs : EventArgs
	{
		// Fields
		private readonly Exception exception;

		public RegistrationFailedArgs(Exception exception)
		{
			this.exception = exception;
		}

		public Exception Exception
		{
			get { return exception; }
		}
	}
}
