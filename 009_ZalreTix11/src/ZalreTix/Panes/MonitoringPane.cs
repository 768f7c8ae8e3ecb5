/*
 * Shows network status in a user control: a list of known remote peers with how each one is
 * reached, and a box with the relay connection state. LoadPane fills both views once and
 * subscribes to peer-state and connectivity events through the client observer. UnLoadPane removes
 * those subscriptions, and Dispose calls it when the pane is still loaded. Callbacks may arrive on
 * other threads, so each display method re-posts itself to the control's thread before touching
 * controls. Each list row wraps one peer and recomputes its text and icon from the peer monitor
 * when that peer's state changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZalreTix.Client.PM;
using Com.EltaNex.Common.Global;
using Com.EltaNex.UI;
using ZalreTix.Client.Remoting;
using Com.EltaNex.Common.Localization;
using ZalreTix.Common.Network;
using Com.EltaNex.Common.ToolBox;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.Server;
using ZalreTix.Remote.EventArgument;
using ConnectivityEventArgs = ZalreTix.Common.Network.ConnectivityEventArgs;
using RelayStateEventArgs = ZalreTix.Common.Network.RelayStateEventArgs;

namespace ZalreTix.Panes
{
	/// <summary>
	/// UI providing network states summary
	/// </summary>
	public partial class MonitoringPane : UserControl
	{
		#region Private Types
		/// <summary>
		/// Values are cast to int and used as image indexes, so their order must match icon_keys:
		/// Connected is 0 ("image.OK"), Disconnected is 1, Connecting is 2.
		/// </summary>
		private enum MonitoringIcons
		{
			Connected,
			Disconnected,
			Connecting
		}

		/// <summary>
		/// Represents a peer state in the list view used here
		/// </summary>
		private class PeerMonitoringItem : ListViewItem
		{
			/// <summary>
			/// Never null, because the constructor throws on a null peer.
			/// </summary>
			private readonly XPeer m_peer;

			public PeerMonitoringItem( XPeer p )
			{
				if( p == null )
					throw new ArgumentNullException();
				m_peer = p;
				Text = m_peer.ToString();
				// Creates the second column's subitem up front so FillItem can always write
				// SubItems[1].
				SubItems.Add("");

				FillItem();
			}

			public XPeer Peer
			{
				get
				{
					return m_peer;
				}
			}

			public void Refresh()
			{
				FillItem();
			}

			/// <summary>
			/// Checks in order LAN, Internet, relay, then not connected, and the first match wins.
			/// For example, an online peer connected on LAN, directly connected and also reachable
			/// by relay shows "LAN ( &lt;DirectlyConnected&gt; + Relay )" with the Connected icon.
			/// </summary>
			private void FillItem()
			{
				bool peerOnline = m_peer.IsOnline;
				ImageIndex = peerOnline ? (int)MonitoringIcons.Connected : (int)MonitoringIcons.Disconnected;
				Text = m_peer.ToString();

				string additionalText;
				// LAN ?
				if( peerOnline && SESrv.Instance.PeerMonitor.IsConnected( m_peer.Id, NetworkType.Lan ) )
				{
					SubItems[1].Text = LocalizedString.Get( "LAN" );
					additionalText = string.Empty;

					if( SESrv.Instance.PeerMonitor.IsPeerDirectlyConnected( m_peer.Id ) )
						additionalText += " ( " + LocalizedString.Get("Info.DirectlyConnected");

					if( SESrv.Instance.PeerMonitor.IsAvailableOn( m_peer.Id, NetworkType.Relay ) )
					{
						// With no direct connection, this opens the bracket itself, giving "LAN (
						// + Relay )".
						if( additionalText == string.Empty )
							additionalText += " (";

						additionalText += " + " + LocalizedString.Get("Relay");
					}
					// The bracket is closed only if one of the two checks above opened it.
					if( additionalText != string.Empty )
						additionalText += " )";
					SubItems[1].Text = SubItems[1].Text + additionalText;
					ImageIndex = (int) MonitoringIcons.Connected;
				}
				else
				// Internet ?
				if( peerOnline && SESrv.Instance.PeerMonitor.IsConnected(m_peer.Id, NetworkType.Internet) )
				{
					SubItems[1].Text = LocalizedString.Get( "Internet" );
					additionalText = string.Empty;

					if( SESrv.Instance.PeerMonitor.IsPeerDirectlyConnected(m_peer.Id) )
						additionalText += " ( " + LocalizedString.Get("Info.DirectlyConnected");

					if( SESrv.Instance.PeerMonitor.IsAvailableOn( m_peer.Id, NetworkType.Relay ) )
					{
						if( additionalText == string.Empty )
							additionalText += " (";

						additionalText += " + " + LocalizedString.Get("Relay");
					}
					if( additionalText != string.Empty )
						additionalText += " )";
					SubItems[1].Text = SubItems[1].Text + additionalText;
					ImageIndex = (int) MonitoringIcons.Connected;
				}
				else
				// Relay ?
				if( peerOnline && SESrv.Instance.PeerMonitor.IsAvailableOn(m_peer.Id, NetworkType.Relay) )
				{
					// This is reached only when neither LAN nor Internet matched but the relay
					// did.
					if( SESrv.Instance.PeerMonitor.IsPeerDirectlyConnected(m_peer.Id) )
						SubItems[1].Text = LocalizedString.Get("Info.DirectlyConnected") + " ( + " + LocalizedString.Get("Relay") + " )";
					else
						SubItems[1].Text = LocalizedString.Get( "Relay" );
					ImageIndex = (int) MonitoringIcons.Connected;
				}
				else
				{
					SubItems[1].Text = LocalizedString.Get("Message.NotConnected");
					ImageIndex = (int) MonitoringIcons.Disconnected;
				}
			}
		}

		#endregion

		/// <summary>
		/// The order must match MonitoringIcons, because icon indexes are taken from that enum and
		/// also hard-coded in RefreshRelayState.
		/// </summary>
		private static readonly string[] icon_keys = new string[]{ "image.OK", "image.Cancel", "image.sync2" };

		readonly ImageList m_small_icon = null;
		/// <summary>
		/// Set by LoadPane and cleared by UnLoadPane, so events are subscribed only once; Dispose
		/// reads it to decide whether to unsubscribe.
		/// </summary>
		bool m_is_loaded = false;
		private IContainer components = null;

		public MonitoringPane()
		{
			InitializeComponent();

			lock( this )
			{
				if( m_small_icon == null )
				{
					// One 16x16 list serves both the peer list view, through ImageIndex, and the
					// relay picture box, through Images[n].
					m_small_icon = ImageHelper.GetImageList( icon_keys, new Size(16,16) );
					peerStatesLV.SmallImageList = m_small_icon;
				}
			}
			// Runs after InitializeComponent because the designer texts are keys such as
			// "Button.Close" that this call replaces.
			LocalizedString.LocalizeComponents(this);
		}

		/// <summary>
		/// Refresh component
		/// </summary>
		/// <param name="args">request the state of relay (null) or simply display args.State if not null</param>
		private void RefreshRelayState( RelayStateEventArgs args )
		{
			// BeginInvoke queues the call and returns at once; the same args are passed again on
			// the UI thread.
			if( InvokeRequired )
			{
				BeginInvoke(new MethodInvoker(
					delegate(){
						RefreshRelayState(args);
					}));
				return;
			}

			#pragma warning disable 168
			// Any exception while getting the relay manager is swallowed. A missing manager then
			// ends the method and leaves the display unchanged.
			IRelayManager rm = null;
			try
			{
				rm = SESrv.Instance.NetworkService.GetNetworkManager( NetworkType.Relay ) as IRelayManager;
			}catch{}
			#pragma warning restore 168

			if(rm == null) return;
			// A null args means the current state is read from the relay manager's server.
			if( args == null )
			{
				args = new RelayStateEventArgs( rm.RelayServer, rm.RelayServer.State );
			}

			switch( args.State )
			{
				case RelayState.Connected:
					relayStatePB.Image = m_small_icon.Images[0];
					relayLbl.Text = LocalizedString.Get("Message.Relay.ConnectedOn", args.RelayServer.Location);
					reTryRelayBtn.Enabled = false;
					break;
				case RelayState.WaitForAccept:
					relayStatePB.Image = m_small_icon.Images[2];
					relayLbl.Text = LocalizedString.Get("Message.Relay.WaitForAccept");
					reTryRelayBtn.Enabled = false;
					break;
				case RelayState.WaitNextTry:
				{
					relayStatePB.Image = m_small_icon.Images[2];
					// NextTime is used as seconds. For 75 the total is at least 60, so the text is
					// "1min 15s"; for 42 it is "42s".
					TimeSpan ts = new TimeSpan( 0, 0, args.RelayServer.NextTime);
					relayLbl.Text = LocalizedString.Get( "Error.TryConnectRelay", string.Format( ts.TotalSeconds < 60.0 ? "{0}s" : "{1}min {0}s", ts.Seconds, ts.Minutes ) );
					reTryRelayBtn.Enabled = true;
					break;
				}
				case RelayState.Connecting:
					relayStatePB.Image = m_small_icon.Images[2];
					relayLbl.Text = LocalizedString.Get("Message.Relay.Connecting");
					reTryRelayBtn.Enabled = false;
					break;
				case RelayState.Disconnected:
					relayStatePB.Image = m_small_icon.Images[1];
					relayLbl.Text = LocalizedString.Get("Message.Relay.Disconnected" );
					// Disconnected adds one reason: communication disabled if the manager is not
					// running, else the server's message key, else the countdown to the next try.
					if( rm.IsRunning == false )
						relayLbl.Text += "\n(" + LocalizedString.Get("Message.CommunicationDisabled") + ")";
					else
					if( args.RelayServer.Message != null )
						relayLbl.Text += "\n(" + LocalizedString.Get( args.RelayServer.Message ) + ")";
					else
					{
						TimeSpan ts = new TimeSpan( 0, 0, args.RelayServer.NextTime);
						relayLbl.Text += string.Format( " ({0})", string.Format( ts.TotalSeconds < 60.0 ? "{0}s" : "{1}min {0}s", ts.Seconds, ts.Minutes ) );
					}
					reTryRelayBtn.Enabled = true;
					break;
				// Unlike the other states, Error leaves reTryRelayBtn's Enabled value as it was.
				case RelayState.Error:
					relayStatePB.Image = m_small_icon.Images[1];
					relayLbl.Text = LocalizedString.Get("Message.Relay.Disconnected" );
					relayLbl.Text += "\n(" + LocalizedString.Get(args.RelayServer.Message) + ")";
					break;
			}
		}

		/// <summary>
		/// Show a list of known peers and their network states
		/// </summary>
		private void DisplayPeerStates()
		{
			if( peerStatesLV.InvokeRequired )
			{
				// Invoke is synchronous here, so the calling thread waits until the list is
				// rebuilt.
				peerStatesLV.Invoke(new MethodInvoker(DisplayPeerStates));
				return;
			}

			try
			{
				// The list is rebuilt from scratch, without the local peer, matched by Id. An
				// exception is only traced and can leave the list partly filled.
				peerStatesLV.Items.Clear();

				IList<XPeer> peers = SESrv.Instance.PeerService.GetKnownPeers();
				XPeer localPeer = SESrv.Instance.PeerService.GetLocalPeer();

				foreach( XPeer p in peers )
				{
					if( p.Id != localPeer.Id )
						peerStatesLV.Items.Add( new PeerMonitoringItem(p) );

				}
			}
			catch(Exception e)
			{
				System.Diagnostics.Trace.WriteLine("!> MONITOR DISPLAY PEERS :" + e);
			}
		}

		public void HideCloseButton()
		{
			closeBtn.Visible = false;
		}

		/// <summary>
		/// Subscribes to different events once the pane is loaded
		/// </summary>
		public void LoadPane()
		{
			// Repeated calls do nothing until UnLoadPane clears the flag.
			if( m_is_loaded ) return;

			m_is_loaded = true;

			// Both views are filled before the subscriptions, so the pane shows data before any
			// event arrives.
			RefreshRelayState(null);
			DisplayPeerStates();

			ClientObserver co = SESrv.Instance.ClientObserver;
			co.Subcribe2Event( EventType.PeerStateChanged, new EventHandler(pm_PeerStateChanged) );
			co.Subcribe2Event( EventType.ConnectivityError, new EventHandler(connectivityChanged) );
		}

		/// <summary>
		/// Unsubscribes events
		/// </summary>
		public void UnLoadPane()
		{
			m_is_loaded = false;

			ClientObserver co = SESrv.Instance.ClientObserver;
			co.Unsubcribe2Event(EventType.PeerStateChanged, new EventHandler(pm_PeerStateChanged) );
			co.Unsubcribe2Event(EventType.ConnectivityError, new EventHandler(connectivityChanged) );
		}

		private void reTryRelayBtn_Click(object sender, EventArgs e)
		{
			// Only the peer list is rebuilt here; the relay box changes only when
			// RefreshRelayState runs.
			SESrv.Instance.NetworkService.ForceReconnectTo( NetworkType.Relay );
			DisplayPeerStates();
		}

		private void refreshBtn_Click(object sender, EventArgs e)
		{
			SESrv.Instance.NetworkService.RefreshConnectionsState();
			DisplayPeerStates();
		}

		private void connectivityChanged(object sender, EventArgs e)
		{
			ConnectivityEventArgs args  = e as ConnectivityEventArgs;

			// The exception's message is shown first. The RefreshRelayState call below then sets
			// relayLbl again whenever a relay manager is found.
			if( args != null && args.Exception != null )
				pm_Error(sender,  args);

			RefreshRelayState(null);
			DisplayPeerStates();
		}
		private void pm_Error(object sender, EventArgs e)
		{
			ConnectivityEventArgs args  = e as ConnectivityEventArgs;

			if(args == null) return;

			// Invoke waits, so this text is set before connectivityChanged moves on to the relay
			// refresh.
			if( relayLbl.InvokeRequired )
				relayLbl.Invoke(
					new MethodInvoker(
						delegate(){
							relayLbl.Text = args.Message;
						}));
			else relayLbl.Text = args.Message;

		}

		private void pm_PeerStateChanged(object sender, EventArgs e)
		{
			XPeerEventArgs args =  e as XPeerEventArgs;
			if( args == null ) return;


			if( peerStatesLV.InvokeRequired )
			{
				// The args already cast are re-posted, so the type check passes again on the UI
				// thread.
				peerStatesLV.BeginInvoke(new MethodInvoker(
					delegate(){
						pm_PeerStateChanged(sender,  args);
					}));
				return;
			}

			// Only rows whose peer Id matches are refreshed; a peer that is not in the list is not
			// added.
			IEnumerator iter = peerStatesLV.Items.GetEnumerator();
			while( iter.MoveNext() )
			{
				PeerMonitoringItem lvItem = iter.Current as PeerMonitoringItem;

				if( lvItem == null )
					continue;

				if( lvItem.Peer.Id == args.Peer.Id )
					lvItem.Refresh();
			}
		}

		/// <summary>
		/// This closes the hosting form; HideCloseButton hides the button when closing that form is
		/// not wanted.
		/// </summary>
		private void closeBtn_Click(object sender, EventArgs e)
		{
			if( ParentForm != null )
				ParentForm.Close();
		}

		private void relayLbl_TextChanged(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Both pictures share this handler, and the sender picks the page. The cursor is restored
		/// in finally, even after an error is shown.
		/// </summary>
		private void pictBuyIt_Click(object sender, EventArgs e)
		{
			Cursor cursor = this.Cursor;
			try
			{
				this.Cursor = Cursors.WaitCursor;

				if (sender == this.pictBuyIt)
					WebSiteNavigator.OpenPage(WebSiteNavigator.Page.Product);
				else if (sender == this.pictMoreInfo)
					WebSiteNavigator.OpenPage(WebSiteNavigator.Page.AboutLicense);

			}
			catch (Exception exc)
			{
				PMZalreTix.Root.PromptFactory.ShowError(exc, false);
			}
			finally
			{
				this.Cursor = cursor;
			}
		}

		private void pict_hover(object sender, EventArgs e)
		{
			// Hover sets the hand cursor and a border on the picture; pict_leave undoes both.
			Cursor = Cursors.Hand;
			if (sender is PictureBox)
			{
				PictureBox pict = sender as PictureBox;
				if (pict != null)
				{
					pict.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
				}
			}
		}
		private void pict_leave(object sender, EventArgs e)
		{
			Cursor = Cursors.Arrow;
			if (sender is PictureBox)
			{
				PictureBox pict = sender as PictureBox;
				if (pict != null)
				{
					pict.BorderStyle = System.Windows.Forms.BorderStyle.None;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Unsubscribing before base disposal stops the observer from calling back into a
			// disposed control.
			if (m_is_loaded)
				UnLoadPane();

			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
