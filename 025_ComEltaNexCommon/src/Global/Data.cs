/*
 * Holds process-wide static settings and state for the engine: run state, cultures, the local peer
 * id, working directories, relay servers, sync and worker timings, group membership and license
 * values. The static constructor captures the UI culture, fixes an en-US culture for internal use,
 * creates the secure peer data container and loads relay servers from configuration. Group and
 * peer methods keep the local group list in step with the crypto manager and PeerMonitor. State is
 * the only property guarded by a reader/writer lock, and group changes lock on the group list;
 * other properties are plain static fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Configuration;
using Com.EltaNex.Common.Localization;
using System.Globalization;
using System.Diagnostics;
using Com.EltaNex.Common.ToolBox;
using System.Security;
using System.Runtime.InteropServices;
using Com.EltaNex.Common.ToolBox.Security.Cryptography;
using System.Threading;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using Com.EltaNex.Common.Configuration;

namespace Com.EltaNex.Common.Global
{
    /// <summary>
    /// Store global variables.
    /// </summary>
    public sealed class Data
    {
        /// <summary>
        /// Application state.
        /// </summary>
        public enum SEState : int { Stopped, IsStarting , Started, IsStopping, InvalidDatabase, Ready = Started, Quitting = IsStopping }
        /// <summary>
        /// Shared dictionary for arbitrary extra values; the getter returns this single instance,
        /// so callers change its entries directly, with no locking here.
        /// </summary>
        private static readonly Dictionary<string, object> extendedProperties = new Dictionary<string, object>();

        public static Dictionary<string, object> ExtendedProperties
        {
            get { return extendedProperties; }
        }

        #region Configuration

        /// <summary>
        /// Looked up once when the type initializes; the values then stay fixed for the process.
        /// </summary>
        public static readonly string NONAME = LocalizedString.Get("unnamed");
        public static readonly string NODESCRIPTION = LocalizedString.Get("undescribed");


        /// <summary>
        /// Runs once before Data is first used, after the static field initializers; an exception
        /// here, for example while reading configuration in InitRelayLocations, surfaces as
        /// TypeInitializationException and leaves the type unusable.
        /// </summary>
        static Data()
        {

            // Captures the UI culture of whichever thread first touches Data; later changes to
            // that thread's culture do not reach HMICulture.
            m_hmi_culture = Thread.CurrentThread.CurrentUICulture;
            // Fixed culture for internal formatting, independent of the user's settings.
            m_inner_culture = new CultureInfo("en-US"); 

            #region Sync / Failure recovery configuration
 
            m_loop_back = false;
            m_sniff = false;

            // Created empty and exposed read-only through SecuredPeerData; the field can't be
            // replaced, so callers can only change its contents.
            m_secured_peer_data = new SecureString();
            Assert.Create(m_secured_peer_data);  
       
            InitRelayLocations();
                     
            #endregion   
                     
        }

        /// <summary>
        /// Rebuilds _relayLocation from the custom "Relay" configuration value: a non-empty value
        /// yields a new one-item list built by RelayServer.FromString, while a missing or empty
        /// value sets the list to null, so readers of RelayLocation must handle null.
        /// </summary>
        private static void InitRelayLocations()
        {
             string customRelay = AppConfigManager.GetCustomValue("Relay");
             if (!String.IsNullOrEmpty(customRelay))
             {
                 RelayServer relay = RelayServer.FromString(customRelay, null);
                 _relayLocation = new List<RelayServer>();
                 _relayLocation.Add(relay);
             }
             else
             {
                 _relayLocation = null;
             }
        }

        #endregion


        #region General Informations

        private static string incomingDirectoryPath;

        private static string m_license_path;
        public static string LicensePath { get { return m_license_path; } set { m_license_path = value; } }

        /// <summary>
        /// Starts as Stopped; access goes through m_rwl, so many threads can read at once while a
        /// writer is exclusive. Both accessors wait without timeout, and the finally blocks release
        /// the lock even if something throws.
        /// </summary>
        private static SEState m_state = SEState.Stopped;
        private static readonly ReaderWriterLock m_rwl = new ReaderWriterLock();
        public static SEState State
        {
            get
            {
                m_rwl.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    return m_state;
                }
                finally
                {
                    m_rwl.ReleaseReaderLock();
                }
            }
            set
            {
                m_rwl.AcquireWriterLock(Timeout.Infinite);
                try
                {
                    m_state = value;
                }
                finally
                {
                    m_rwl.ReleaseWriterLock();
                }
            }
        }

        #region Global Parameters

        private static readonly CultureInfo m_inner_culture;
        private static readonly CultureInfo m_hmi_culture;
        public static CultureInfo HMICulture 
        { 
            get 
            { 
                return m_hmi_culture; 
            } 
        }
        
        public static CultureInfo InternalCulture
        {
            get
            {
                return m_inner_culture;
            }
        }

        private static Guid m_peer_id;
        private static string m_shell_temp_directory = String.Empty;

        public static string IncomingDirectoryPath
        {
            get { return incomingDirectoryPath; }
            set { incomingDirectoryPath = value; }
        }


        /// <summary>
        /// Gets or sets the PeerId representing the current instance of the engine.
        /// </summary> 
        public static Guid PeerId
        {
            get
            {
                return m_peer_id;
            }
            set
            {
               // Traces the new identity only when it is non-empty; clearing it with Guid.Empty is
               // stored without output.
               Trace.WriteLineIf(value != Guid.Empty, "\n \t\t > I am " + value + " < \n");
               m_peer_id = value;
            }
        }

        public static string ShellTempDirectory
        {
            get { return m_shell_temp_directory; }
            // A value that does not name an existing directory, null included, is ignored and the
            // previous path is kept.
            set { if (Directory.Exists(value)) m_shell_temp_directory = value; }
        }
        private static string m_shellEx_temp_directory;

        public static string ShellExTempDirectory
        {
            get { return m_shellEx_temp_directory; }
            // Same rule as ShellTempDirectory, but this field starts as null rather than an empty
            // string.
            set { if (Directory.Exists(value)) m_shellEx_temp_directory = value; }
        }

        private static bool m_debug = true;
        public static bool DebugMode
        {
            get { return m_debug; }
            set { m_debug = value; }
        }

        private static bool m_loop_back = false;
        public static bool LoopBack
        {
            get { return Data.m_loop_back; }
            set { Data.m_loop_back = value; }
        }
        
        private static bool m_sniff = false;
        public static bool Sniff 
        { 
            get { return Data.m_sniff; } 
            set { Data.m_sniff = value; } 
        }

        private static List<RelayServer> _relayLocation;

        /// <summary>
        /// Relay address and Port used by Send to connect to the relay network. 
        /// </summary>
        public static List<RelayServer> RelayLocation
        {
            get { return _relayLocation; }
            set
            {
                // Assigning null does not store null directly: it reloads the list from
                // configuration, which can still give null when no "Relay" value is set.
                if (value == null)
                    InitRelayLocations();
                else
                    _relayLocation = value;
            }
        }
        
        public static string SEPath
        {
            get { return sePath; }
            set { sePath = value; }
        }
        private static string sePath;

        /// <summary>
        /// Time to wait before starting workers.
        /// </summary>
        public static int ScanUpdateStart
        {
            get
            {
                // Reads configuration on every access; a missing or non-numeric value falls back
                // to 30, so "45" gives 45, while "abc" or no entry gives 30.
                int val;
                string str = AppConfigManager.GetCustomValue("ScanUpdateStart");
                if (!int.TryParse(str, out val))
                    return 30;
                return val;
            }
        }

        /// <summary>
        /// Period of time for wake up activities.
        /// </summary>
        public static int ScanUpdatePeriod
        {
            get
            {
                int val;
                string str = AppConfigManager.GetCustomValue("ScanUpdatePeriod");
                if (!int.TryParse(str, out val))
                    return 30;
                return val;
            }
        }

        /// <summary>
        /// Group ids this peer belongs to; the add and remove methods lock on this list, and Groups
        /// returns this same instance.
        /// </summary>
        private static readonly List<Guid> m_group_id_list = new List<Guid>();
        public static List<Guid> Groups { get { return m_group_id_list; } }

        #region Sync / Failure recovery parameters
 
        /// <summary>
        /// Timing between sync request are separated in (millisec).
        /// </summary>
        private static int m_sync_gap = 20000;
        /// <summary>
        /// Default 20000 ms, that is 20 seconds between sync requests.
        /// </summary>
        public static int SyncGap
        {
            get { return m_sync_gap; }
            set { m_sync_gap = value; }
        }

        /// <summary>
        /// Define if duplicate received message is handled.
        /// </summary>
        private static bool m_active_duplicated_message = false;
        public static bool ActiveDuplicatedMessage
        {
            get { return m_active_duplicated_message; }
            set { m_active_duplicated_message = value; }
        }
        private static bool m_in_sync = false;
        public static bool InSync
        {
            get { return m_in_sync; }
            set { m_in_sync = value; }
        }

        /// <summary>
        /// Index used in FingerPrint generator (a finger print is a global unique id used to identify a message).
        /// </summary>
        private static int m_finger_print_index = 0;
        public static int FingerPrintIndex
        {
            get { return m_finger_print_index; }
            set { m_finger_print_index = value; }
        }

        private static readonly SecureString m_secured_peer_data;
        public static SecureString SecuredPeerData { get { return m_secured_peer_data; } }

        /// <summary>
        /// Worker wake up to send message up to the network, message has been inserted in store (DB) by protocol 
        /// But not sent in network.
        /// </summary> 
        private static int m_redo_log_worker = 500;
        public static int RedoLogWorker
        {
            get { return m_redo_log_worker; }
            set { m_redo_log_worker = value; }
        }

        private static int m_max_message_sync_reply = 20;
        public static int MaxMessageSyncReply
        {
            get { return m_max_message_sync_reply; }
            set { m_max_message_sync_reply = value; }
        }
        private static int m_max_message_for_sync = 100;
        public static int MaxMessageForSync
        {
            get { return m_max_message_for_sync; }
            set { m_max_message_for_sync = value; }
        }
        private static int m_delay_message_for_sync = 2000;
        public static int DelayMessageForSync
        {
            get { return m_delay_message_for_sync; }
            set { m_delay_message_for_sync = value; }
        }
        private static int m_gap_file_transfer = 200;
        public static int GapFileTransfer
        {
            get { return m_gap_file_transfer; }
            set { m_gap_file_transfer = value; }
        }

        // Parameter for protocol to know if he participate to sync of status.
        private static bool m_participate_sync = false;
        public static bool ParticipateSync
        {
            get { return m_participate_sync; }
            set { m_participate_sync = value; }
        }

        private static int m_instant_message_worker = 100;
        public static int InstantMessageWorker
        {
            get { return m_instant_message_worker; }
            set { m_instant_message_worker = value; }
        }

        /// <summary>
        /// Guid.Empty is ignored. A new id is added to the list only once, but the key and IV go to
        /// the crypto manager on every call, even when the id is already listed, and that call runs
        /// inside the list lock.
        /// </summary>
        public static void AddGroupID(Guid id, byte[] k, byte[] iv)
        {
            lock (m_group_id_list)
            {
                if (id != Guid.Empty)
                {
                    if (!m_group_id_list.Contains(id))
                        m_group_id_list.Add(id);  
                
                    AbstractCryptoManager.GetManager().AddGroup(id, k, iv); // Add key to the vault.
                }
            }
        }
        
        /// <summary>
        /// Records only the id, without the crypto manager; an empty or already listed id leaves
        /// the list unchanged.
        /// </summary>
        public static void AddGroupID(Guid id)
        {
            lock (m_group_id_list)
            {
                if (id != Guid.Empty)
                {
                    if (!m_group_id_list.Contains(id))
                    {
                        m_group_id_list.Add(id);
                    }
                }
            }
        }

        public static void RemoveGroupID(Guid gid, Guid pid, Guid acpid)
        {

            // Runs on every call, whatever pid is, and outside the list lock.
            PeerMonitor.DropGroupLinks(gid, pid);

   
            // The group and its key are dropped locally only when the departing member is this
            // peer; List.Remove on an absent id just returns false.
            if ( pid == Data.PeerId)
            {
                lock (m_group_id_list)
                {
                    m_group_id_list.Remove(gid);
                    // Remove key from the vault.
                    AbstractCryptoManager.GetManager().RemoveGroup(gid);
                }
            }
        }

        public static bool IsMemberGroupID(Guid id)
        {
            return Data.m_group_id_list.Contains(id);
        }

        public static void AddKnownPeerID(Guid id, string publicKey, string privateKey)
        {

            // Needs a non-empty id and public key, and the local peer's own id also needs a
            // private key. For example, the local id with an empty private key is rejected, while
            // another peer's id needs only its public key. The crypto call takes the private key
            // before the public key.
            if (id != Guid.Empty && !String.IsNullOrEmpty(publicKey) && ((Data.m_peer_id != id) || !String.IsNullOrEmpty(privateKey)))
            {
                AbstractCryptoManager.GetManager().AddPeer(id, privateKey, publicKey);
                PeerMonitor.MonitorPeer(id);

            }
            else
            {
                // A rejected registration is only reported on the console; nothing is thrown and
                // no state changes.
                Console.Out.WriteLine("Cannot register peer '{0}' (public key null?{1} | private key null?{2})", id, String.IsNullOrEmpty(publicKey), String.IsNullOrEmpty(privateKey));
            }
        }

        public static void RemovePeerID(Guid id)
        {
            // Guid.Empty is ignored; otherwise the peer is removed from the crypto manager first,
            // then from PeerMonitor.
            if (id != Guid.Empty)
            {
                AbstractCryptoManager.GetManager().RemovePeer(id);
                PeerMonitor.RemovePeer(id);
            }
        }
        #endregion
        #endregion

 
        #region Log 
        
        /// <summary>
        /// Its level comes from the configuration switch named TraceLevelSwitch; with no such
        /// entry, the level is Off.
        /// </summary>
        private static readonly TraceSwitch m_trace_switch = new TraceSwitch("TraceLevelSwitch", "Level of trace");
        public static TraceSwitch TraceLevelSwitch { get { return m_trace_switch; } }
        #endregion


        /// <summary>
        /// License key and serial code start as the text form of an empty Guid, and the
        /// configuration type starts as an empty string, until the setters assign them.
        /// </summary>
        private static string _licenseKey = Guid.Empty.ToString();
        private static string serialCode = Guid.Empty.ToString();
        private static string configurationType = String.Empty;

        public static string LicenseKey
        {
            get { return _licenseKey; }
            set { _licenseKey = value; }
        }


        public static string SerialCode
        {
            get { return serialCode; }
            set { serialCode = value; }
        }

        public static string ConfigurationType
        {
            get { return configurationType; }
            set { configurationType = value; }
        }

        #endregion
    }
}
