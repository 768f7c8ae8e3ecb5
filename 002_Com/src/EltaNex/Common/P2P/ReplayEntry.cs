/*
 * Holds one replayable remote method call for a group: the message id, sender and recipient peer
 * ids, invocation time, target type, object and method index, plus the serialized arguments and a
 * hash of them. GetBytes and FromBytes convert entries to and from a fixed 112-byte header
 * followed by the arguments and then the hash, with the hash length taken from whatever remains.
 * When ArgsHash is non-empty the arguments are held encrypted. ReCryptArguments decrypts them with
 * the sender's key, checks the hash and re-encrypts them for a new recipient, while
 * UnCryptArguments decrypts with the recipient's key, checks the hash and deserializes them into
 * an object array. An empty hash marks the arguments as plain serialized bytes.
 */
using System;
using System.Text;

using Com.EltaNex.Common;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Serialization;
using Com.EltaNex.Common.ToolBox.Security.Cryptography;
using Com.EltaNex.Common.VirtualSpaceService;

using System.IO;


namespace Com.EltaNex.Common.P2P
{
    public class ReplayEntry:IRedoLogEntry
    {
        //********************************
        // Datas
        //********************************
        private Guid m_mid;
        private Guid m_gid;
        private Guid m_fpid;
        private Guid m_tpid;
        /// <summary>
        /// Invocation time is kept as DateTime ticks and InvocationDate rebuilds it from them, so
        /// the DateTimeKind is not kept.
        /// </summary>
        private Int64 m_date;
        private Guid m_tid;
        private Guid m_oid;
        private int m_midx;

        private byte[] m_args;
        private byte[] m_argsHash;

        /// <summary>
        /// Not written by GetBytes, so it is false on any entry built by FromBytes.
        /// </summary>
        private bool m_ack = false;
        /// <summary>
        /// Excluded from runtime serialization along with the delegate below, and neither is
        /// written by GetBytes.
        /// </summary>
        [NonSerializedAttribute]
        private int m_lastInvalidReplay = 0;

        [NonSerialized]
        private Test m_crDel = null;


        //********************************
        // Public Functions
        //********************************
        public ReplayEntry()
        { }
        public ReplayEntry(Guid mid, Guid gid, Guid fpid, Guid tpid, DateTime dt, Guid tid, Guid oid, int midx, byte[] args, byte[] args_hash)
        {
            m_mid = mid;
            m_gid = gid;
            m_fpid = fpid;
            m_tpid = tpid;
            m_date = dt.Ticks;
            m_tid = tid;
            m_oid = oid;
            m_midx = midx;

            m_args = args;
            m_argsHash = args_hash;
        }


        public bool CanAck
        {
            get { return m_ack; }
            set { m_ack = value; }
        }
        public int LastInvalidReplay
        {
            get { return m_lastInvalidReplay; }
            set { m_lastInvalidReplay = value; }
        }


        //********************************
        // Public Properties
        //********************************
        public bool IsReplay
        {
            // Always true for this type, just as Local is always false.
            get { return true; }
        }

        public Guid MessageId
        {
            get { return m_mid; }
        }

        public Guid Group
        {
            get { return m_gid; }
        }

        public Guid From
        {
            get { return m_fpid; }
        }

        public Guid To
        {
            get { return m_tpid; }
        }

        public DateTime InvocationDate
        {
            get { return new DateTime(m_date); }
            set { m_date = value.Ticks; }
        }

        public Guid TypeId
        {
            get { return m_tid; }
        }

        public Guid ObjectId
        {
            get { return m_oid; }
        }

        public int MethodIndex
        {
            get { return m_midx; }
        }

        public byte[] Args
        {
            get { return m_args; }
        }


        public byte[] ArgsHash
        {
            get { return m_argsHash; }
        }


        public bool Local
        {
            get { return false; }
        }

        #region Serialization
        /// <summary>
        /// The header is 112 bytes: four Guids (64), ticks (8), two more Guids (32), then the
        /// method index and argument length (8). With 20 argument bytes and a 32-byte hash the
        /// entry takes 164 bytes.
        /// </summary>
        public static int ByteLength(IRedoLogEntry rle)
        {
            return 16 + 16 + 16 + 16 + 8 + 16 + 16 + 4 + 4 + rle.Args.Length + rle.ArgsHash.Length;
        }
        public static byte[] GetBytes(IRedoLogEntry rle)
        {
            byte[] bytes = new byte[ByteLength(rle)];
            Array.Copy(rle.MessageId.ToByteArray(), 0, bytes, 0, 16);
            Array.Copy(rle.Group.ToByteArray(), 0, bytes, 16, 16);
            Array.Copy(rle.From.ToByteArray(), 0, bytes, 32, 16);
            Array.Copy(rle.To.ToByteArray(), 0, bytes, 48, 16);
            Array.Copy(BitConverter.GetBytes(rle.InvocationDate.Ticks), 0, bytes, 64, 8);
            Array.Copy(rle.TypeId.ToByteArray(), 0, bytes, 72, 16);
            Array.Copy(rle.ObjectId.ToByteArray(), 0, bytes, 88, 16);
            Array.Copy(BitConverter.GetBytes(rle.MethodIndex), 0, bytes, 104, 4);
            // Only the argument length is stored. The hash starts right after the arguments
            // (offset 132 in the example above) and runs to the end of the buffer.
            Array.Copy(BitConverter.GetBytes(rle.Args.Length), 0, bytes, 108, 4);
            Array.Copy(rle.Args, 0, bytes, 16 + 16 + 16 + 16 + 8 + 16 + 16 + 4 + 4, rle.Args.Length);
            Array.Copy(rle.ArgsHash, 0, bytes, 16 + 16 + 16 + 16 + 8 + 16 + 16 + 4 + 4 + rle.Args.Length, rle.ArgsHash.Length);
            return bytes;
        }

        public static ReplayEntry FromBytes(byte[] buffer, int offset, int length)
        {
            ReplayEntry rle = new ReplayEntry();
            byte[] guid = new byte[16];

            // 112 is the minimum length, a header with no arguments or hash.
            if (buffer == null || offset < 0 || length < 112 || buffer.Length - offset < length)
                throw new ArgumentException();
            Array.Copy(buffer, offset, guid, 0, 16);
            rle.m_mid = new Guid(guid);
            Array.Copy(buffer, offset + 16, guid, 0, 16);
            rle.m_gid = new Guid(guid);
            Array.Copy(buffer, offset + 32, guid, 0, 16);
            rle.m_fpid = new Guid(guid);
            Array.Copy(buffer, offset + 48, guid, 0, 16);
            rle.m_tpid = new Guid(guid);
            rle.m_date = BitConverter.ToInt64(buffer, offset + 64);
            Array.Copy(buffer, offset + 72, guid, 0, 16);
            rle.m_tid = new Guid(guid);
            Array.Copy(buffer, offset + 88, guid, 0, 16);
            rle.m_oid = new Guid(guid);
            rle.m_midx = BitConverter.ToInt32(buffer, offset + 104);
            // A zero or negative argument length returns at once, leaving Args and ArgsHash null.
            int la = BitConverter.ToInt32(buffer, offset + 108);
            if (la <= 0)
                return rle;
            if (la > length - 112)
                throw new ArgumentException();
            rle.m_args = new byte[la];
            Array.Copy(buffer, offset + 112, rle.m_args, 0, la);
            // The hash length is whatever follows the arguments within length: for example, length
            // 164 with 20 argument bytes leaves a 32-byte hash.
            rle.m_argsHash = new byte[length - 112 - la];
            Array.Copy(buffer, offset + 112 + la, rle.m_argsHash, 0, rle.m_argsHash.Length);

            return rle;
        }
        #endregion

        #region Crypto
        /// <summary>
        /// Hands the arguments on to a new recipient. Encrypted arguments are decrypted with the
        /// group and original sender key and checked against the stored hash, which is then kept;
        /// plain arguments get a fresh hash of their bytes. The recipient is updated before
        /// encrypting, and afterwards ArgsHash is non-empty, so later calls treat the arguments as
        /// encrypted.
        /// </summary>
        public void ReCryptArguments(Guid tpid)
        {
            // Check if we need to decrypt the data
            byte[] plain;
            byte[] hash = null;
            if (ByteArrayHelper.IsEmpty(m_argsHash))
                plain = m_args;
            else
            {
                plain = AbstractCryptoManager.GetManager().DeCryptData(m_gid, m_fpid, m_args);
                hash = AbstractCryptoManager.GetManager().ComputeHash(plain);
                // A mismatch throws before any field changes, so the entry stays as it was.
                if (!ByteArrayHelper.AreEquals(hash, m_argsHash))
                    throw new SECryptoException(string.Format("Hash values are not identiques"));
            }

            // Save values
            m_tpid = tpid;
            if (hash == null)
                m_argsHash = AbstractCryptoManager.GetManager().ComputeHash(plain);
            m_args = AbstractCryptoManager.GetManager().EncryptData(m_gid, tpid, plain);
        }

        /// <summary>
        /// Returns the call arguments. With a non-empty hash the bytes are decrypted for the group
        /// and the current recipient and must hash to ArgsHash, otherwise SECryptoException is
        /// thrown. The stream is disposed on every path.
        /// </summary>
        public object[] UnCryptArguments()
        {
            MemoryStream stream = null;
            try
            {
                // Uncrypt message
                if (ByteArrayHelper.IsEmpty(this.ArgsHash))
                    stream = new MemoryStream(this.Args);
                else
                {
                    byte[] args = AbstractCryptoManager.GetManager().DeCryptData(this.Group, m_tpid, this.Args);
                    byte[] cargsHash = AbstractCryptoManager.GetManager().ComputeHash(args);
                    if (!ByteArrayHelper.AreEquals(cargsHash, this.ArgsHash))
                        throw new SECryptoException(string.Format("Hash values are not identiques"));
                    // Once verified, the bytes must deserialize to an object array; a non-null
                    // value of another type makes the cast throw InvalidCastException.
                    stream = new MemoryStream(args);
                }

                // Deserialize the arguments
                return (object[])SerializationHelper.DeserializeObject(stream);
            }
            finally
            {
                if (stream != null)
                    stream.Dispose();
            }
        }

        public Test CanReplayDelegate
        {
            get { return m_crDel; }
            set { m_crDel = value; }
        }

        #endregion
    }
}
