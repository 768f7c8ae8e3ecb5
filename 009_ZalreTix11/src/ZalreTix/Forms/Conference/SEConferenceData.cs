/*
 * Holds a conference's participants, id, creation time and message lists, and stores them in a
 * file with BinaryFormatter through a custom ISerializable path. The constructor copies each
 * non-null peer's id into pids, and SendMessage sends text to those ids through the peer service,
 * then raises MessageSentEventHandler. On save, history and received messages are merged into one
 * list. On load, the local peer and the peers are looked up again by id in the root contact
 * collection, and the received list starts empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ZalreTix.Client.PM;
using ZalreTix.Remote.EventArgument;
using Com.EltaNex.Common.ToolBox;

namespace ZalreTix.Forms.Conference
{
	/// <summary>
	/// Ensemble d'informations concernant les données d'une conférence SE,
	/// c'est-à-dire les peers participant à la conférence, l'id de la conférence.
	/// </summary>
	[Serializable]
	public class SEConferenceData : ISerializable
	{
		/// <summary>
		/// These contact references are not written to the stream; the deserializing constructor
		/// rebuilds them from ids.
		/// </summary>
		[NonSerialized]
		private readonly List<PMContact> peers;
		/// <summary>
		/// Filled once in the constructor, so later changes made through Peers never reach the
		/// recipients; peers [A, null, B] gives pids [A.Id, B.Id].
		/// </summary>
		private readonly List<Guid> pids;
		[NonSerialized]
		private readonly PMContact localPeer;
        private readonly List<XConfMessageArgs> messagesHistory;
        private readonly List<XConfMessageArgs> messagesReceived;
		private readonly DateTime creationDate;
		
		public DateTime CreationDate
        {
            get { return creationDate; }
        }
		
		public event EventHandler<XConfMessageArgs> MessageSentEventHandler;
		
		
		#region Properties
		private readonly Guid id;
		public Guid Id
		{
			get { return id;}
		}
		
		public IList<PMContact> Peers
		{
			get { return this.peers; }
		}
		
		public PMContact LocalPeer
		{
			get { return this.localPeer; }
		}
		
		public List<XConfMessageArgs> History
		{
			get { return this.messagesHistory; }
		}
		
		public List<XConfMessageArgs> MessagesReceived
		{
			get { return this.messagesReceived; }
		}
		#endregion

		#region Constructor
		public SEConferenceData(List<PMContact> peers, PMContact localPeer, Guid conferenceId)
		{
			Assert.IsValid(peers);
			Assert.IsValid(localPeer);

			this.peers		  = peers;
			this.id			  = conferenceId;
			this.localPeer  = localPeer;
			
			this.messagesHistory = new List<XConfMessageArgs>();
			this.messagesReceived = new List<XConfMessageArgs>();
			
			this.creationDate = DateTime.Now;
			
			this.pids = new List<Guid>();
			
			foreach (PMContact pmc in peers)
			    if (pmc != null)
				    this.pids.Add(pmc.Id);
		}
		
		public SEConferenceData(List<PMContact> peers, PMContact localPeer)
		:this(peers, localPeer, Guid.NewGuid())
		{}
		#endregion
		
		#region Public methods
		public void SendMessage(string message)
		{
			PMZalreTix.Root.PeerService.SendMessage(this.Id, this.pids, message);
			
			// The event is raised only after the peer service call returns, so an exception there
			// means no event.
			if (MessageSentEventHandler!= null)
			{
				// The local peer's id fills both of the first two arguments, and the full pids
				// list goes along as recipients.
				XConfMessageArgs args = new XConfMessageArgs(localPeer.Id, localPeer.Id, id, pids, message);
				MessageSentEventHandler(this, args);
			}
		}
		
		public void AddMessage(XConfMessageArgs message)
		{
			messagesReceived.Add(message);
		}
		
		public static void Serialize(string filePath, SEConferenceData confData)
		{
			Stream stream = null;
			
			try
			{
				// Any existing file is deleted before the stream is opened with FileMode.Create.
				FileHelper.SecureFileDelete(filePath);
				
				stream = File.Open(filePath, FileMode.Create);
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, confData);
			}
				
			finally
			{
				if (stream != null)
                    stream.Dispose();
			}
		}
		
		public static SEConferenceData Deserialize(string filePath)
		{
			Stream stream = null;
			try 
			    {
			        stream = File.Open(filePath, FileMode.Open);
			        var formatter = new BinaryFormatter();
			        // The finally block disposes the stream even when Deserialize or the cast
			        // throws.
			        return ((SEConferenceData) formatter.Deserialize(stream));
			    }
			
			finally
			    {
			        if (stream != null)
			            stream.Dispose();
			    }
		}
		#endregion

		#region ISerializable implementation
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// History entries come first and received messages after; 2 history entries and 3
			// received ones are saved as 5, and after loading they all sit in History.
			List<XConfMessageArgs> history = new List<XConfMessageArgs>(this.messagesHistory);
			foreach (XConfMessageArgs xms in messagesReceived)
			{
				history.Add(xms);
			}
            info.AddValue("MessageHistory", history);
            info.AddValue("pids", this.pids);
            info.AddValue("Id", this.id);
            info.AddValue("CreationDate", this.creationDate);
		}

		public SEConferenceData(SerializationInfo info, StreamingContext ctxt)
		{
			// Deserialization needs PMZalreTix.Root, its peer service and its contacts to be
			// ready, because the local peer is resolved from them.
			this.localPeer= PMZalreTix.Root.PMContacts[PMZalreTix.Root.PeerService.GetLocalPeer().Id];
			
			this.messagesHistory = ((List<XConfMessageArgs>)(info.GetValue("MessageHistory", typeof(List<XConfMessageArgs>))));
			
			this.pids = ((List<Guid>)(info.GetValue("pids", typeof(List<Guid>))));
			// Peers are rebuilt in pids order, so null peers from the first construction do not
			// come back.
			this.peers = new List<PMContact>(pids.Count);
			
			
				foreach (Guid pid in this.pids)
				{
					peers.Add(PMZalreTix.Root.PMContacts[pid]);
				}
			
			
			this.id = ((Guid)(info.GetValue("Id", typeof(Guid))));
			
            this.messagesReceived = new List<XConfMessageArgs>();
			
			this.creationDate = info.GetDateTime("CreationDate");
		}
		#endregion
	}
}
