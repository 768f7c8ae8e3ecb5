using System;
using System.Runtime.Serialization;

using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.TimeService;

namespace Com.EltaNex.Common.PeerService {
	/// <summary>
	/// Instant message of SEFAT
	/// </summary>
	[Serializable]
	public class InstantMessage : IInstantMessage, ISEObject {
		/// <summary>
		/// Message identifier
		/// </summary>
		private Guid m_id;
		/// <summary>
		/// Group identifier
		/// </summary>
		private Guid m_gid;
		/// <summary>
		/// From; id of sender peer
		/// </summary>
		private Guid m_fid;
		/// <summary>
		/// To; id of recipient peer or group
		/// </summary>
		private Guid m_tid;
		/// <summary>
		/// Conference identifier
		/// </summary>
		private Guid m_confid;
		/// <summary>
		/// Date of the message
		/// </summary>
		private DateTime m_date;
		/// <summary>
		/// Messages content
		/// </summary>
		private string m_content;
		/// <summary>
		/// Is the message already processed ?
		/// </summary>
		private bool m_processed;
		/// <summary>
		/// Date of processing
		/// </summary>
		private DateTime m_process_date;
		/// <summary>
		/// Date of deletion
		/// </summary>
		private DateTime m_date_delete = TimeManager.MinInvalid;
		
		/// <summary>
		/// The object service
		/// </summary>
		[NonSerialized]
		private IObjectService m_os;

		/// <summary>
		/// Restore the object service after deserialization
		/// </summary>
		[OnDeserialized]
		private void OnDeserialized(StreamingContext context) {
			m_os = ObjectServiceSingleton.Get();
		}

		/// <summary>
		/// Assert this object is complete
		/// </summary>
		public void AssertState() {
			// Only the object service is checked, because MarkProcessed and Delete need it to
			// save.
			Assert.State(m_os, "m_os");
		}

		/// <summary>
		/// Message constructor
		/// </summary>
		public InstantMessage() {
			// First initialize objectservice
			Assert.IsValid(m_os = ObjectServiceSingleton.Get());

			// Initialize the values to default one
			m_id = Guid.Empty;
			m_gid = Guid.Empty;
			m_fid = Guid.Empty;
			m_tid = Guid.Empty;
			m_tid = Guid.Empty;
			m_confid = Guid.Empty;
			m_date = TimeManager.MinInvalid;
			m_content = String.Empty;
			m_processed = false;
			m_process_date = TimeManager.MinInvalid;
			m_date_delete = TimeManager.MinInvalid;
		}

        /// <summary>
        /// Get/Set the messages identifier
        /// </summary>
		public Guid Id {
			get {
				return m_id;
			}
			set {
                m_id = value;
			}
		}

        /// <summary>
        /// Check if message is early received
        /// </summary>
		public bool IsEarly {
			get {
				// Always false; a message is never treated as early.
				return false;
			}
		}

        /// <summary>
        /// Check if message is deleted
        /// </summary>
		public bool IsDeleted {
			get {
				// MinInvalid is the "not deleted" marker; any other delete date counts as deleted.
				return (m_date_delete != TimeManager.MinInvalid);
			}
		}

        /// <summary>
        /// Get/Set the messages name
        /// </summary>
		public string Name {
			get {
				return ToString();
			}
			// The name is always derived from ToString, so assignments are ignored.
			set { }
		}

        /// <summary>
        /// Get/Set the messages group identifier
        /// </summary>
		public Guid GroupId {
			get { return m_gid; }
			set { m_gid = value; }
		}
        
        /// <summary>
        /// Get/Set the messages sender
        /// </summary>
		public Guid From {
			get { return m_fid; }
			set { m_fid = value; }
		}

        /// <summary>
        /// Get/Set the messages recipient
        /// </summary>
		public Guid To {
			get { return m_tid; }
			set { m_tid = value; }
		}

        /// <summary>
        /// Get/Set the messages conference identifier
        /// </summary>
		public Guid ConfId {
			get { return m_confid; }
			set { m_confid = value; }
		}

        /// <summary>
        /// Get/Set the messages reception date
        /// </summary>
		public DateTime DateReceive {
			get { return m_date; }
			set { m_date = value; }
		}

        /// <summary>
        /// Get/Set the messages content
        /// </summary>
		public string Content {
			get { return m_content; }
			set { m_content = value; }
		}

        /// <summary>
        /// Check if message is processed
        /// </summary>
		public bool Processed {
			get { return m_processed; }
		}

        /// <summary>
        /// Get the messages processing date
        /// </summary>
		public DateTime ProcessDate {
			get { return m_process_date; }
		}

        /// <summary>
        /// Mark the message as processed
        /// </summary>
		public void MarkProcessed() {
			AssertState();

			m_processed = true;
			m_process_date = TimeManager.Now;
			// Processing is persisted at once; calling it again overwrites the process date with
			// the new time and saves again.
			m_os.Save(this);
		}

        /// <summary>
        /// Delete the message
        /// </summary>
		public void Delete() {
			AssertState();

			// Deleting twice keeps the first delete date and skips a second save.
			if (IsDeleted == false) {
				m_date_delete = TimeManager.Now;

				// And save
				m_os.Save(this);
			}
		}
	}
}
