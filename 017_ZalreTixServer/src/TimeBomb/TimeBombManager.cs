/*
 * Tracks a trial period from two timestamps: an encrypted installation time kept as a value under
 * a local-machine registry key, and an encrypted last-use time kept in the t_config database
 * table. Check combines HasInvalidState and HasExpired into State, stops networking when either
 * fails, and otherwise refreshes the last-use time. HasInvalidState fails when the install value
 * is missing or the clock reads earlier than the install time or well before the last saved use;
 * HasExpired fails once MaxDays have passed since install. StartBombing arms a one-shot timer and
 * a system clock-change handler, and both run InterCheckBombing, which notifies remote clients on
 * failure and re-arms the timer only while authorized. Subclasses supply the period, delays and
 * title.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Reflection;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Com.EltaNex.Common.ToolBox.Security.Cryptography;
using Microsoft.Win32;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.Db.Access;
using System.Collections.Generic;
using ZalreTix.Server.State;
using ZalreTix.Remote.Server.TimeBomb;
using ZalreTix.Remote.TimeBomb;
using ZalreTix.Remote.Server;
using ZalreTix.Remote.Dto;

namespace ZalreTix.Server.TimeBomb
{
    public abstract class TimeBombManager : XBaseService, IXTimeBombManager
    {
        /// <summary>
        /// Length of the trial in days, counted from the installation date by HasExpired and
        /// DaysRemaining.
        /// </summary>
        public abstract int MaxDays { get; }
        /// <summary>
        /// ActivateDelay and NextDelay are timer due times in milliseconds: the first check after
        /// StartBombing, then each re-check while State stays Authorized.
        /// </summary>
        public abstract long ActivateDelay { get; }
        public abstract long NextDelay { get; }
        public abstract string Title { get; }

        /// <summary>
        /// The key used for storing the installation date to the registy
        /// </summary>
        readonly byte[] keyB = { 107, 101, 121, 95, 112, 108, 97, 99, 101, 104, 111, 108, 100, 101, 114 };

        /// <summary>
        /// Its ASCII text serves both as the registry value name and as the key-derivation password
        /// for the delayed-save entry, just as keyB does for the installation date.
        /// </summary>
        readonly byte[] delayedSave = { 115, 97, 118, 101, 95, 112, 108, 97, 99, 101, 104, 111, 108, 100, 101, 114 };

        /// <summary>
        /// The key used for storing the registy entries
        /// </summary>
        readonly byte[] regPath = { 83, 79, 70, 84, 87, 65, 82, 69, 92, 83, 69 };

        /// <summary>
        /// The registry key that will hold the <see cref="TimeBomb" /> values.
        /// </summary>
        readonly RegistryKey tbK;
        /// <summary>
        /// 0/1 flag switched with Interlocked so StartBombing arms the timer and handler only once
        /// until StopBombing resets it to 0.
        /// </summary>
        int m_bombingStarted = 0;
        /// <summary>
        /// Re-entrancy guard for SystemEvents_TimeChanged, 1 while a clock-change check is running.
        /// </summary>
        int m_system_evts = 0;

        /// <summary>
        /// Current result of the last Check, or the state set by the constructor.
        /// </summary>
        TimeBombState m_state;

        /// <summary>
        /// Time checking thread.
        /// </summary>
        Timer tbTimer;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeBombManager" /> class.
        /// </summary>
        public TimeBombManager(IServerStateContext context)
            : base(context)
        {
            // Opens the registry key for writing, creating it if missing. Only
            // UnauthorizedAccessException is caught: tbK then stays null, RegitryConfigExist
            // returns false, and every later Check reports PermissionDenied.
            try
            {
                tbK = Registry.LocalMachine.OpenSubKey(System.Text.Encoding.ASCII.GetString(regPath), true) ??
                      Registry.LocalMachine.CreateSubKey(System.Text.Encoding.ASCII.GetString(regPath));

                m_state = TimeBombState.NotStarted;
            }
            catch (UnauthorizedAccessException)
            {
                m_state = TimeBombState.PermissionDenied;
            }
        }

        /// <summary>
        /// Base variant returns false; subclasses may override.
        /// </summary>
        public virtual bool PrivateAllowed { get { return false; } }

        /// <summary>
        /// Invalid state is tested first because HasExpired returns false whenever the state is
        /// invalid, so the order alone separates the two failures.
        /// </summary>
        public void Check()
        {
            if (HasInvalidState)
            {
                State = TimeBombState.PermissionDenied;
                StopNetWork();
            }
            else if (HasExpired)
            {
                State = TimeBombState.Expired;
                StopNetWork();
                // The last-use time is still stored after expiry, so HasInvalidState keeps
                // comparing against a current value.
                SaveLastDate();
            }
            else
            {
                SaveLastDate();
                State = TimeBombState.Authorized;
            }
        }

        void StopNetWork()
        {
            // When the core server has no virtual space service, nothing is stopped and only State
            // changes.
            if (Context.CoreServer.VirtualSpaceService != null)
                Context.CoreServer.VirtualSpaceService.StopNetworking();
        }

        /// <summary>
        /// Base variant reports false; TimeBombPro overrides it.
        /// </summary>
        public virtual bool IsInTransaction { get { return false; } }

        public TimeBombState State
        {
            get
            {
                return m_state;
            }

            set
            {
                m_state = value;
            }
        }

        /// <summary>
        /// Reading this property can write to the database: on first use, when no last date is
        /// stored, it saves the current time.
        /// </summary>
        public bool HasInvalidState
        {
            get
            {
                if (!RegitryConfigExist) return true;

                try
                {
                    DateTime beginningDate = GetInstallationDate();

                    // GetInstallationDate returns MinValue when the registry value is absent.
                    if (beginningDate == DateTime.MinValue) return true;

                    // A clock reading earlier than the installation time counts as invalid.
                    if (DateTime.Now.CompareTo(beginningDate) < 0) return true;

                    DateTime? lastDate = GetLastDate();

                    // No last-use row yet: the current time is recorded and the state is accepted.
                    if (lastDate == null)
                    {
                        SaveLastDate();
                        return false;
                    }

                    // With the default Offset of -12, a last date of 10:00 gives a threshold of
                    // 22:00 on the previous day: a clock at 23:00 that day passes, and one at
                    // 21:00 is invalid. When Offset is negative, the second comparison alone
                    // decides.
                    if (DateTime.Now.CompareTo(lastDate.Value) < 0 &&
                        DateTime.Now.CompareTo(lastDate.Value.AddHours(Offset)) < 0)
                    {
                        return true;
                    }

                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    // Registry access was refused while reading the installation value.
                    return true;
                }
                catch (InstallationDateNotFound)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns false when the state is invalid, so callers must test HasInvalidState
        /// separately. Reading it evaluates HasInvalidState again, including its possible database
        /// write.
        /// </summary>
        public bool HasExpired
        {
            get
            {
                if (!HasInvalidState)
                {
                    DateTime expirationDay = GetInstallationDate();

                    // With MaxDays 30, the trial is expired from exactly 30 days after the
                    // recorded install time onward.
                    if (DateTime.Now.CompareTo(expirationDay.AddDays(MaxDays)) < 0) return false;

                    return true;
                }
                else return false;
            }
        }

        /// <summary>
        /// Only the first caller while the flag is 0 gets past the CompareExchange; later calls do
        /// nothing until StopBombing.
        /// </summary>
        public void StartBombing()
        {
            if (Interlocked.CompareExchange(ref m_bombingStarted, 1, 0) == 0)
            {
                // Records the current time as the last use before any check runs.
                SaveLastDate();

                SystemEvents.TimeChanged += SystemEvents_TimeChanged;

                if (tbTimer == null)
                {
                    // A period of Infinite makes this a one-shot timer, and InterCheckBombing
                    // re-arms it. The callback ignores the state argument.
                    tbTimer = new Timer(InterCheckBombing, "Tb", ActivateDelay, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread-pool thread or on the SystemEvents thread, and calls Check each
        /// time.
        /// </summary>
        void InterCheckBombing(object state)
        {
            Check();

            if (State == TimeBombState.Expired)
            {
                Context.RemoteServer.UpdateClients(EventType.TimeBombExpired, EventArgs.Empty);
            }
            else if (State == TimeBombState.PermissionDenied)
            {
                Context.RemoteServer.UpdateClients(EventType.TimeBombInvalidState, EventArgs.Empty);
            }
            else if (State == TimeBombState.Authorized && tbTimer != null)
            {
                // Only an authorized result re-arms the timer, so after expiry or denial the timer
                // never fires again. The null test skips re-arming once StopBombing has disposed
                // it.
                tbTimer.Change(NextDelay, Timeout.Infinite);
            }
        }

        void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            // A clock-change event that arrives while a check is still running is dropped rather
            // than queued.
            if (Interlocked.CompareExchange(ref m_system_evts, 1, 0) == 0)
            {
                InterCheckBombing(null);
                Interlocked.Exchange(ref m_system_evts, 0);
            }
        }

        /// <summary>
        /// True between a successful StartBombing and the next StopBombing.
        /// </summary>
        public bool Started { get {  return m_bombingStarted == 1; } }

        /// <summary>
        /// Saves the last use, disposes the timer, detaches the clock handler and clears the flag,
        /// so StartBombing can arm everything again.
        /// </summary>
        public void StopBombing()
        {
            SaveLastDate();

            if (tbTimer != null)
            {
                tbTimer.Dispose();
                tbTimer = null;
            }

            SystemEvents.TimeChanged -= SystemEvents_TimeChanged;
            Interlocked.Exchange(ref m_bombingStarted, 0);
        }

        /// <summary>
        /// True only when the key opened and the installation value exists. A null key or a refused
        /// read gives false.
        /// </summary>
        public bool RegitryConfigExist
        {
            get
            {
                try
                {
                    if (tbK != null)
                        return tbK.GetValue(System.Text.Encoding.ASCII.GetString(keyB)) != null;
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Hours added to the last saved date to form the clock-rollback tolerance. -12 allows the
        /// clock to read up to 12 hours before the last use.
        /// </summary>
        public virtual int Offset { get { return -12; } }

        /// <summary>
        /// content_key of the t_config row that holds the encrypted last-use time.
        /// </summary>
        protected virtual string LAST_DATE_KEY { get { return "A213364D-DCCD-4c7d-B3E1-546D4BAD1193"; } }

        /// <summary>
        /// Localization key for the expires-in message; TimeBombPro overrides it.
        /// </summary>
        public virtual string ExpiresInMessage { get { return "Message.Trial.ExpiresIn"; } }

        /// <summary>
        /// A new array is built on every read, so a caller changing it affects nothing else.
        /// </summary>
        public virtual int[] ExpirationsDays { get { return new[] { 1, 2, 5, 10, 20, 27, 30 }; } }

        /// <summary>
        /// Counts from the last saved use, not from the current time. For example, with MaxDays 30
        /// and a last use 10.5 days after install, 30 - 10.5 = 19.5, which rounds up to 20. With no
        /// stored last use, the result is MaxDays.
        /// </summary>
        public int DaysRemaining
        {
            get
            {
                DateTime? lastDate = GetLastDate();

                if (lastDate != null)
                {
                    DateTime install = GetInstallationDate();
                    TimeSpan span = lastDate.Value.Subtract(install);

                    double remaining = MaxDays - span.TotalDays;

                    return (int)Math.Ceiling(remaining);
                }
                else return MaxDays;
            }
        }
        
        /// <summary>
        /// Maps localization keys to button results. A new dictionary is built on each read;
        /// TimeBombPrivate overrides it with an upgrade label.
        /// </summary>
        protected virtual Dictionary<string, object> ButtonsWithClose
        {
            get
            {
                var map = new Dictionary<string, object> {
                    { "Button.ActivateLicense", TimeBombButton.Open },
                    { "Button.Close", TimeBombButton.Close }
                };

                return map;
            }
        }

        protected virtual Dictionary<string, object> ButtonsWithContinue
        {
            get
            {
                var map = new Dictionary<string, object> {
                    { "Button.ActivateLicense", TimeBombButton.Open },
                    { "Button.Continue", TimeBombButton.Continue }
                };

                return map;
            }
        }

        /// <summary>
        /// Backing delegate, read without a lock in SaveLastDate.
        /// </summary>
        event EventHandler<LastDateSaveArgs> m_lastDateSaved;

        /// <summary>
        /// Synchronized accessors lock on the instance, so concurrent subscribe and unsubscribe
        /// calls do not lose handlers.
        /// </summary>
        public event EventHandler<LastDateSaveArgs> LastDateSaved
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_lastDateSaved += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_lastDateSaved -= value; }
        }

        /// <summary>
        /// Calls to this method are removed at compile time unless the TIME_BOMB symbol is defined,
        /// and the body is empty anyway.
        /// </summary>
        [System.Diagnostics.Conditional("TIME_BOMB")]
        static public void TraceBomb(string msg, params object[] args)
        {
        }

        /// <summary>
        /// Saves the installation time.
        /// </summary>
        public void SaveInstallationTime()
        {
            // PBKDF2 uses the keyB text as the password and the executing assembly's public key as
            // the salt, so the value only decrypts with the same text and the same assembly
            // signature.
            using (MemoryStream mem = new MemoryStream())
            {
                Rfc2898DeriveBytes bytes = new Rfc2898DeriveBytes(System.Text.Encoding.ASCII.GetString(keyB),
                    Assembly.GetExecutingAssembly().GetName().GetPublicKey());
                RijndaelManaged rijndael = new RijndaelManaged();
                // With the default 128-bit block, the first 16 derived bytes become the key and
                // the next 16 the IV. GetInstallationDate must draw them in the same order.
                ICryptoTransform tr = rijndael.CreateEncryptor(bytes.GetBytes(rijndael.BlockSize / 8),
                    bytes.GetBytes(rijndael.BlockSize / 8));

                CryptoStream stream = new CryptoStream(mem, tr, CryptoStreamMode.Write);
                // Eight bytes of UTC ticks; the block padding makes the ciphertext 16 bytes.
                stream.Write(BitConverter.GetBytes(DateTime.Now.ToUniversalTime().Ticks), 0, 8);
                // Close writes the final padded block. MemoryStream.ToArray still works after the
                // stream is closed.
                stream.Close();

                // Overwrites any existing value, so calling this again restarts the trial period.
                tbK.SetValue(System.Text.Encoding.ASCII.GetString(keyB), mem.ToArray());
            }
        }

        /// <summary>
        /// Returns null when no delayed-save value exists. Otherwise it decrypts the stored ticks
        /// with a key derived from the delayedSave text.
        /// </summary>
        public DateTime? GetDelayedSave()
        {
            if (tbK.GetValue(System.Text.Encoding.ASCII.GetString(delayedSave)) != null)
            {
                using (MemoryStream mem = new MemoryStream())
                {
                    Rfc2898DeriveBytes bytes = new Rfc2898DeriveBytes(System.Text.Encoding.ASCII.GetString(delayedSave),
                        Assembly.GetExecutingAssembly().GetName().GetPublicKey());
                    RijndaelManaged rijndael = new RijndaelManaged();
                    ICryptoTransform tr = rijndael.CreateDecryptor(bytes.GetBytes(rijndael.BlockSize / 8),
                        bytes.GetBytes(rijndael.BlockSize / 8));

                    // The decryptor in write mode takes ciphertext in, and the plaintext
                    // accumulates in mem.
                    CryptoStream stream = new CryptoStream(mem, tr, CryptoStreamMode.Write);
                    byte[] registryDateBytes = (byte[])tbK.GetValue(System.Text.Encoding.ASCII.GetString(delayedSave));

                    if (registryDateBytes == null)
                        throw new InstallationDateNotFound(); /* throw exception instead of asserting */

                    stream.Write(registryDateBytes, 0, registryDateBytes.Length);
                    stream.Close();

                    DateTime delayedSaveDate = new DateTime(BitConverter.ToInt64(mem.ToArray(), 0)).ToLocalTime();

                    return delayedSaveDate;
                }
            }
            else return null;
        }

        /// <summary>
        /// Writes the marker only when no installation value exists, so an installed trial is never
        /// touched.
        /// </summary>
        public void DelayedSave()
        {
            if (!RegitryConfigExist) /* do not override if a time bomb has already been installed */
            {
                using (MemoryStream mem = new MemoryStream())
                {
                    Rfc2898DeriveBytes bytes = new Rfc2898DeriveBytes(System.Text.Encoding.ASCII.GetString(delayedSave),
                        Assembly.GetExecutingAssembly().GetName().GetPublicKey());
                    RijndaelManaged rijndael = new RijndaelManaged();
                    ICryptoTransform tr = rijndael.CreateEncryptor(bytes.GetBytes(rijndael.BlockSize/8),
                        bytes.GetBytes(rijndael.BlockSize/8));

                    CryptoStream stream = new CryptoStream(mem, tr, CryptoStreamMode.Write);
                    // Stores the ticks of DateTime.MinValue as the marker.
                    stream.Write(BitConverter.GetBytes(DateTime.MinValue.Ticks), 0, 8);
                    stream.Close();

                    tbK.SetValue(System.Text.Encoding.ASCII.GetString(delayedSave), mem.ToArray());
                }
            }
        }

        /// <summary>
        /// Returns null when the row is missing or its content is NULL. Otherwise it Base64-decodes
        /// the content, decrypts it through the crypto manager with Guid.Empty and Data.PeerId, and
        /// reads 8 bytes of ticks.
        /// </summary>
        public DateTime? GetLastDate()
        {
            object result = DbManager.ExecuteScalar(null, "SELECT content FROM t_config WHERE content_key=@k",
                                                    DbManager.GetDbParameter("@k", LAST_DATE_KEY));
            if (result == null || result is DBNull)
            {
                return null;
            }
            else
            {
                byte[] dateAsByte = AbstractCryptoManager.GetManager().DeCryptData(Guid.Empty, Data.PeerId, Convert.FromBase64String(result.ToString()));
                long dateInLong = BitConverter.ToInt64(dateAsByte, 0);
                // The ticks were saved from a UTC time. The new DateTime has unspecified kind, and
                // ToLocalTime treats that kind as UTC.
                DateTime dateInCSharp = new DateTime(dateInLong).ToLocalTime();

                return dateInCSharp;
            }
        }

        /// <summary>
        /// Checks when you will be out of version evaluation
        /// </summary>
        /// <param name="day">Indicates over the number of days remaining out of evaluation</param>
        /// <param name="days">
        /// List of days as the integer
        /// If List <code>null</code> or <code>{}</code> - return <code>true</code>
        /// </param>
        /// <returns>
        /// <code>true</code> if out of estimate in number of <seealso cref="day" />
        /// If <code>true</code> then <seealso cref="day" /> contains a day remaining out of evaluation - assert <code>day != -1</code>
        /// </returns>
        /// <returns><code>false</code> if not out of estimate in number of <seealso cref="day" /></returns>
        public bool IsVersionExpiresIn(out int day, params int[] days)
        {
            // For example, with the default list and DaysRemaining 5, the match sets day to 5 and
            // returns true. Once expired, the result is false with day -1. When not expired and no
            // days are given, the result is true with day -1.
            bool result = false;
            day = -1;
            if (!HasExpired)
            {
                if (days != null && days.Length > 0)
                {
                    foreach (int d in days)
                    {
                        // Reads the database on every loop pass, because DaysRemaining calls
                        // GetLastDate.
                        int dayFound = DaysRemaining;
                        if (d == dayFound)
                        {
                            day = d;
                            result = true;
                            break;
                        }
                    }
                }
                else result = true;
            }
            return result;
        }

        /// <summary>
        /// Checks when you will be out of version evaluation
        /// </summary>
        /// <param name="days">
        /// List of days as the integer
        /// If List <code>null</code> or <code>{}</code> - return <code>true</code>
        /// </param>
        /// <returns>
        /// <code>true</code> if out of estimate in number of days contained in the array of days
        /// <code>false</code> if not out of estimate in number of days contained in the array of days
        /// </returns>
        public bool IsVersionExpiresIn(params int[] days)
        {
            // Discards the matched day and keeps only the boolean.
            int day;
            return IsVersionExpiresIn(out day, days);
        }

        /// <summary>
        /// GetLastDate decides between INSERT and UPDATE on the same key. The ticks are stored in
        /// UTC, encrypted for the local peer's public key and Base64-encoded, which GetLastDate
        /// reverses.
        /// </summary>
        public void SaveLastDate(DateTime date)
        {
            byte[] bytes;
            string base64cDate;

            if (GetLastDate() == null)
            {
                bytes = BitConverter.GetBytes(date.ToUniversalTime().Ticks);

                bytes = AbstractCryptoManager.GetManager().EncryptPeer(PeerService.Local.PublicKey, bytes, 0,
                                                                       bytes.Length);
                base64cDate = Convert.ToBase64String(bytes);

                const string queryInsertLastDate = "INSERT INTO t_config(content_key, content) VALUES(@k, @c)";
                DbManager.ExecuteNonQuery(null, queryInsertLastDate, DbManager.GetDbParameter("@k", LAST_DATE_KEY),
                                          DbManager.GetDbParameter("@c", base64cDate));
            }
            else
            {
                bytes = BitConverter.GetBytes(date.ToUniversalTime().Ticks);

                bytes = AbstractCryptoManager.GetManager().EncryptPeer(PeerService.Local.PublicKey, bytes, 0,
                                                                       bytes.Length);
                base64cDate = Convert.ToBase64String(bytes);

                const string queryInsertLastDate = "UPDATE t_config SET content=@c WHERE content_key=@k";
                DbManager.ExecuteNonQuery(null, queryInsertLastDate, DbManager.GetDbParameter("@c", base64cDate),
                                          DbManager.GetDbParameter("@k", LAST_DATE_KEY));
            }

            // Raised synchronously after the database write, with the local time passed in.
            if (m_lastDateSaved != null)
                m_lastDateSaved(this, new LastDateSaveArgs(date));
        }

        /// <summary>
        /// Save last date used
        /// </summary>
        public void SaveLastDate()
        {
            // Records the current local time.
            SaveLastDate(DateTime.Now);
        }

        /// <summary>
        /// Gets the installation date.
        /// </summary>
        /// <returns>The installation date from the registy.</returns>
        public DateTime GetInstallationDate()
        {
            // Mirrors SaveInstallationTime with a decryptor and returns MinValue when the value is
            // absent. A decryption failure on Close propagates, because HasInvalidState catches
            // only UnauthorizedAccessException and InstallationDateNotFound.
            using (MemoryStream mem = new MemoryStream())
            {
                Rfc2898DeriveBytes bytes = new Rfc2898DeriveBytes(System.Text.Encoding.ASCII.GetString(keyB),
                    Assembly.GetExecutingAssembly().GetName().GetPublicKey());
                RijndaelManaged rijndael = new RijndaelManaged();
                ICryptoTransform tr = rijndael.CreateDecryptor(bytes.GetBytes(rijndael.BlockSize / 8),
                    bytes.GetBytes(rijndael.BlockSize / 8));

                CryptoStream stream = new CryptoStream(mem, tr, CryptoStreamMode.Write);
                byte[] registryDateBytes = (byte[])tbK.GetValue(System.Text.Encoding.ASCII.GetString(keyB));

                if (registryDateBytes == null)
                    return DateTime.MinValue;

                stream.Write(registryDateBytes, 0, registryDateBytes.Length);
                stream.Close();

                DateTime installationDate = new DateTime(BitConverter.ToInt64(mem.ToArray(), 0)).ToLocalTime();

                return installationDate;
            }
        }
    }
}
