/*
 * Declares contracts for a fragmented message channel. IMMessage is a message split into numbered
 * fragments that can be read, written and queried for missing ones. IMessageProcessor receives
 * incoming messages and is told about sent fragments and lost messages. INetworkChannel sends and
 * resends deliveries using a multicast group address, port, TTL and network interface. Two
 * delegates carry interface notifications, and one of them passes the channel that needs an
 * interface.
 */
namespace Com.EltaNex.Common.Network {
   using System;
   using System.Collections.Generic;
   using System.Net;
   using System.Net.Sockets;
   using System.IO;
   using System.Net.NetworkInformation;
   using System.Diagnostics;
   using Com.EltaNex.Common.Configuration;
   using Net = Com.DrareNor.Network;
   using NM = Com.DrareNor.Network.Message;

   public interface IMMessage {
      System.IO.Stream InnerStream { get; }
      System.Guid Id { get; }
      Com.EltaNex.Common.Global.CausalEventCategory Category { get; }
      Com.EltaNex.Common.Global.CausalEventType Type { get; }
      int Length { get; }
      int FragmentCount { get; }
      int FragmentRemaining { get; }
      bool isDisposed { get; }
      int ReadFragment (int n, byte[] buffer, int frgLength);
      bool WriteFragment (int n, byte[] a);
      System.Collections.Generic.List<int> GiveUnreceivedFragment (int m);
      void Close ();
      void SendClose ();
      void Dump (System.IO.TextWriter t, IFormatProvider fp);
   }

   public delegate void NetworkInterfaceChangedHandler ();

   public delegate void NetworkInterfaceRequiredHandler (INetworkChannel n);

   public interface IMessageProcessor {
      void Process (object msg);
      void FragmentSent (MessageHeader h, IMMessage m);
      string Name { get; }
      string Description { get; }
      void LostMessage (Guid mid, Com.EltaNex.Common.Global.CausalEventCategory category);
   }

   /// <summary>
   /// Sends can be cancelled by category and message id. Pending resends are removed by message id
   /// with fragment numbers, or by a single message header.
   /// </summary>
   public interface INetworkChannel:IInitializable {
      bool Disconnected { get; set; }
      void Dispose ();
      void Start ();
      void Resend (global::Network.Delivery d);
      void Send (global::Network.Delivery d);
      void CancelSend (Com.EltaNex.Common.Global.CausalEventCategory category, System.Guid mid);
      void RemoveResends (System.Guid mid, int[] frgs);
      void RemoveResend (MessageHeader mh);
      bool IsSending (System.Guid mid);
      NetworkInterface NetworkInterface { get; set; }
      IPAddress MulticastGroupIP { get; set; }
      int MulticastGroupPort { get; set; }
      int TTL { get; set; }
      IMessageProcessor MessageProcessor { get; set; }
      bool IsConnected { get; }
      void Init ();
   }
}
