/*
 * Holds one conference's state and sends outgoing text to each participant: its id, its peers, the
 * local peer, its creation time, the history loaded from file and the messages received in this
 * session. SendMessage builds one message through SEConfFactory, hands it to every peer, and then
 * raises MessageSentEventHandler so a listener can record it. Serialize and Deserialize write and
 * read the whole object with BinaryFormatter, which goes through GetObjectData and the
 * serialization constructor. Saving merges history and received messages into one list, so a
 * reloaded instance starts with everything in History and an empty MessagesReceived.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.CalneDex.SEConference;

namespace Com.EltaNex.Applications.SEConference
{
    [Serializable]
    public class SEConferenceData : ISerializable
    {
        List<IPeer> peers;
        IPeer localPeer;
        IPeerService peerService;
        /// <summary>
        /// Messages restored from a saved file; this list stays empty for a newly constructed
        /// conference.
        /// </summary>
        List<SEConfMessage> messagesHistory;
        /// <summary>
        /// Messages added through AddMessage during this session; they are not saved on their own,
        /// because GetObjectData folds them into the saved history.
        /// </summary>
        List<SEConfMessage> messagesReceived;
        DateTime creationDate;
        public DateTime CreationDate
        {
            get { return creationDate; }
        }
        public event EventHandler<SEConfMessageArgs> MessageSentEventHandler;
        Guid id;
        public Guid Id { get { return id; } }
        public IList<IPeer> Peers { get { return peers; } }
        public IPeer LocalPeer { get { return localPeer; } }
        public List<SEConfMessage> History { get { return messagesHistory; } }
        public List<SEConfMessage> MessagesReceived { get { return messagesReceived; } }
        /// <summary>
        /// Asserts that the peer service, the peer list and the local peer are valid before storing
        /// them; the caller's list object itself is kept, so later changes to it show in Peers.
        /// </summary>
        public SEConferenceData(List<IPeer> peers, IPeer localPeer, Guid conferenceId, IPeerService peerService)
        {
            Assert.IsValid(peerService);
            Assert.IsValid(peers);
            Assert.IsValid(localPeer);
            this.peers = peers;
            this.id = conferenceId;
            this.localPeer = localPeer;
            this.peerService = peerService;
            this.messagesHistory = new List<SEConfMessage>();
            this.messagesReceived = new List<SEConfMessage>();
            // Local time, written back unchanged on save, so a reloaded conference keeps its first
            // creation time.
            this.creationDate = DateTime.Now;
        }
        /// <summary>
        /// Starts a conference under a newly generated id.
        /// </summary>
        public SEConferenceData(List<IPeer> peers, IPeer localPeer, IPeerService peerService)
            : this(peers, localPeer, Guid.NewGuid(), peerService)
        {

        }
        /// <summary>
        /// Every peer in the list gets the conference id, the full peer list and the same message
        /// object; the event fires only after all sends, and only when something is subscribed.
        /// </summary>
        public void SendMessage(string message)
        {
            SEConfMessage msg = SEConfFactory.CreateMessage(message, this.LocalPeer);
            foreach (IPeer peer in peers)
            {
                peer.SendMessage(this.Id, this.peers, msg);
            }
            if (MessageSentEventHandler != null)
                MessageSentEventHandler(this, new SEConfMessageArgs(this.LocalPeer.Id, Id, peers, msg));
        }
        public void AddMessage(SEConfMessage message)
        {
            this.messagesReceived.Add(message);
        }
        public static void Serialize(string filePath, SEConferenceData confData)
        {
            Stream stream = null;
            try
            {
                // Any existing file at the path is first passed to FileHelper.SecureFileDelete,
                // and then FileMode.Create writes a new one.
                FileHelper.SecureFileDelete(filePath);
                stream = File.Open(filePath, FileMode.Create);
                BinaryFormatter bformatter = new BinaryFormatter();
                bformatter.Serialize(stream, confData);
            }
            finally
            {
                // The finally block disposes the stream even when serialization throws; the
                // exception still reaches the caller.
                if (stream != null)
                    stream.Dispose();
            }
        }
        public static SEConferenceData Deserialize(string filePath)
        {
            Stream stream = null;
            try
            {
                SEConferenceData data = null;
                stream = File.Open(filePath, FileMode.Open);
                BinaryFormatter bformatter = new BinaryFormatter();
                // Reading the stream runs the serialization constructor below; errors from opening
                // or reading the file are not caught here.
                data = (SEConferenceData)bformatter.Deserialize(stream);
                return data;
            }
            finally
            {
                if (stream != null)
                    stream.Dispose();
            }
        }
        #region ISerializable Implementation
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Example: 3 restored history messages and 2 received ones are saved as one 5-entry
            // MessageHistory, with the history first and the received messages after it.
            List<SEConfMessage> history = new List<SEConfMessage>(this.messagesHistory);
            foreach (SEConfMessage message in this.messagesReceived)
            {
                history.Add(message);
            }
            info.AddValue("localPeer", this.localPeer);
            info.AddValue("MessageHistory", history);
            info.AddValue("Peers", this.peers);
            info.AddValue("Id", this.id);
            info.AddValue("CreationDate", this.creationDate);
        }
        public SEConferenceData(SerializationInfo info, StreamingContext ctxt)
        {
            this.localPeer = (IPeer)info.GetValue("localPeer", typeof(IPeer));
            this.messagesHistory = (List<SEConfMessage>)info.GetValue("MessageHistory", typeof(List<SEConfMessage>));
            this.peers = (List<IPeer>)info.GetValue("Peers", typeof(List<IPeer>));
            this.id = (Guid)info.GetValue("Id", typeof(Guid));
            // Starts empty so that only messages added after loading count as received; the
            // manager saves a conference only when this list is non-empty.
            this.messagesReceived = new List<SEConfMessage>();
            this.creationDate = info.GetDateTime("CreationDate");
        }
        #endregion
    }
}
