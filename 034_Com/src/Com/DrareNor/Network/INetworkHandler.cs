namespace Com.DrareNor.Network {
   using System;
   using System.Security.Cryptography.X509Certificates;
   using NM = Com.DrareNor.Network.Message;

   /// <summary>
   /// UnKnown is -1, so default(NetworkState) is Disconnected.
   /// </summary>
   public enum NetworkState {
      UnKnown = -1,
      Disconnected = 0,
      Connected = 1,
      UnAvailable = 2
   }

   public enum NetworkUsage {
      Default,
      Mandatory,
      Exclusive,
      Limited
   }

   /// <summary>
   /// Lifecycle: Init only creates objects, Start acquires the network, Stop releases it, and
   /// Resume reactivates a layer only when CanResume is true.
   /// </summary>
   public interface INetworkHandler : IDisposable {
      #region NetworkHandler Metadata
      /// <summary>
      /// Description of the network layer
      /// </summary>
      string Type { get; }

      /// <summary>
      /// When true, the handler takes group delivery itself through SendToGroup.
      /// </summary>
      bool HandleGroupSending { get; }

      NetworkUsage NetworkUsage { get; }

      int Priority { get; }
      #endregion

      #region Control
      //just create if necessary, no resource actually obtained
      void Init ();

      //When network available/unavailable event trigged
      event EventHandler<ConnectivityChangeEventArgs> ConnectivityStateChanged;

      //When user explictly user or when the application starts and network is available
      /// <summary>
      /// Called by user when startup
      /// </summary>
      void Start ();

      void Stop ();
      #endregion

      /// <summary>
      /// Check if anything went wrong with the network layer
      /// </summary>
      /// <returns></returns>
      bool CheckActivity ();

      //Active eceptional connection
      bool TryConnectPeer (Guid pid);

      bool IsConnected (Guid pid);

      //when something went wrong with the network but it's temporarily OK
      //Lifecycle methods
      //Active the network layer when it's inactivated.
      void Resume ();

      bool CanResume { get; }

      bool Send (Guid pid, NM.INetMessage msg);

      bool SendToGroup (Guid gid, NM.INetMessage msg);
   }
}
