/*
 * Tracks a trial period on the machine. An install timestamp is AES-encrypted into a value under a
 * writable HKLM key, and a last-seen timestamp is encrypted to the local peer and stored in the
 * t_config table. HasInvalidState and HasExpired compare the clock against these two dates,
 * DaysRemaining counts down from MaxDays using the last saved date, and VersionExpiresIn shows a
 * warning when the remaining days fall to a new threshold, then re-saves the last date. Subclasses
 * supply the limits and the dialogs, and the static TimeBomb property always creates a
 * TimeBombPrivate. Init, or SaveLastDate(IPeerService), must supply the peer service before the
 * last date can be saved.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using SEInterfaces.MsgBox;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Security.AccessControl;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.Global;
using System.Data;
using Com.EltaNex.Common.ToolBox.Security.Cryptography;
using Com.EltaNex.UI;
using AppLicenseLib;
using Com.EltaNex.Common.PeerService;
using Desaware.MachineLicense20;
using ZalreTix1_1.ServerForms;

using Com.EltaNex.Common.ToolBox;
using Global = Com.EltaNex.Common.Global;
namespace ZalreTix1_1
{
	/// <summary>
	/// Shared trial logic. Subclasses decide MaxDays, the two delays, the title and what the three
	/// dialog hooks show and return.
	/// </summary>
	public abstract class TimeBombManager
	{
        private IPeerService m_ps;
        private ILicenseManager m_lcm;
		/// <summary>
		/// Registry path and value names are kept as ASCII byte arrays and turned into strings at
		/// each use. keyB names the install-time value and is also the PBKDF2 password for it, and
		/// delayedSave does the same for the deferred marker.
		/// </summary>
		readonly byte[] regPath = { 0x53, 0x4F, 0x46, 0x54, 0x57, 0x41, 0x52, 0x45, 0x5C, 0x53, 0x45 };
		readonly byte[] keyB = { 0x4B, 0x45, 0x59, 0x5F, 0x50, 0x4C, 0x41, 0x43, 0x45, 0x48, 0x4F, 0x4C, 0x44, 0x45, 0x52 };
		readonly byte[] delayedSave = { 0x44, 0x5F, 0x50, 0x4C, 0x41, 0x43, 0x45, 0x48, 0x4F, 0x4C, 0x44, 0x45, 0x52 };
		/// <summary>
		/// Lowest threshold already warned about by this instance. It starts at 1000, so the first
		/// matching threshold below that shows a dialog.
		/// </summary>
		int m_warnForNDayExpiration = 1000;
		readonly RegistryKey tbK;
		readonly RegistryKey delayedK;
        protected ILicenseManager LicenseManager { get { return m_lcm; } }
        protected IPeerService PeerService { get { return m_ps; } }
        public abstract int MaxDays { get; }
        public abstract long ActivateDelay { get; }
		public abstract long NextDelay { get; }
        public abstract string Title { get; }
		public TimeBombManager()
		{
			// Opens the subkey under HKLM for writing and creates it if missing, so both paths
			// need write access to the machine hive. tbK stays open for the object's lifetime.
			tbK = Registry.LocalMachine.OpenSubKey(Encoding.ASCII.GetString(regPath), true);
			if( tbK == null ) tbK = Registry.LocalMachine.CreateSubKey(Encoding.ASCII.GetString(regPath));
			m_state = TimeBombState.Unset;
		}
        /// <summary>
        /// Must run before the parameterless SaveLastDate, which encrypts with
        /// PeerService.Local.PublicKey.
        /// </summary>
        public virtual void Init(IPeerService ps, ILicenseManager lcm)
        {
            m_ps = ps;
            m_lcm = lcm;
        }
		public static void DeferInstall()
		{
		}
		/// <summary>
		/// Starts the updater executable from the application folder with the upgrade argument, or
		/// shows an alert if it is not there.
		/// </summary>
		public static void UpgradePro()
		{
			try {
				// Writes the deferred marker only when no install time was ever stored, so an
				// existing trial clock is left untouched.
				if(!TimeBomb.RegitryConfigExist)
					TimeBomb.DelayedSave( );
				String pPath = Path.Combine(Program.CurrentApplicationPath, "TallaVik.exe");
				if (!File.Exists(pPath))
                {
                    MessageBoxHelper.Get().ShowAlert("Message.UpdaterNotFound");
					return;
				}
				Process.Start( new ProcessStartInfo{ FileName=pPath, WorkingDirectory=Program.CurrentApplicationPath, Arguments="--upgrade2pro" } );
			} catch ( Exception ex ) {
				Trace.WriteLine( "!> Upgr: " + ex );
			}
		}
		/// <summary>
		/// Calls to this method are compiled in only when the TIME_BOMB symbol is defined.
		/// </summary>
		[Conditional( "TIME_BOMB" )]
		public static void TraceBomb( string msg, params object[] args )
		{
		}
		public bool RegitryConfigExist
		{
			// True once an install time has been written under the keyB value name.
			get { return ( tbK.GetValue( Encoding.ASCII.GetString(keyB) ) != null ); }
		}
		public TimeBombState State
		{
			get { return m_state; }
            set { m_state = value; }
        }
		/// <summary>
		/// Tolerance in hours used by HasInvalidState for a clock that is earlier than the last
		/// saved date.
		/// </summary>
		public virtual int Offset
		{
			get { return -12; }
        }
		/// <summary>
		/// Encrypts the current UTC time in ticks (8 bytes) with Rijndael. PBKDF2 over the keyB
		/// string, salted with the executing assembly's public key, yields the key and then the IV,
		/// each BlockSize/8 = 16 bytes at the default 128-bit block. Any earlier install time is
		/// overwritten, which restarts the trial clock.
		/// </summary>
		public void SaveInstallationTime()
		{
            using ( MemoryStream ms = new MemoryStream( ) ) {
				Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes( Encoding.ASCII.GetString(keyB), System.Reflection.Assembly.GetExecutingAssembly( ).GetName( ).GetPublicKey( ) );
				RijndaelManaged rm = new RijndaelManaged( );
                ICryptoTransform ict = rm.CreateEncryptor( pdb.GetBytes( rm.BlockSize / 8 ), pdb.GetBytes( rm.BlockSize / 8 ) );
                CryptoStream cs = new CryptoStream( ms, ict, CryptoStreamMode.Write );
                cs.Write( BitConverter.GetBytes(DateTime.Now.ToUniversalTime().Ticks), 0, 8 );
                // Closing the CryptoStream flushes the final padded block, so ms is read only
                // afterwards. The 8-byte input becomes 16 stored bytes.
                cs.Close( );
                tbK.SetValue( Encoding.ASCII.GetString(keyB), ms.ToArray( ) );
            }
        }
		/// <summary>
		/// Returns null when the marker is absent. Otherwise it decrypts the marker with the
		/// delayedSave-derived key and returns its ticks as local time.
		/// </summary>
		public DateTime? GetDelayedSave()
		{
			if ( tbK.GetValue( Encoding.ASCII.GetString(delayedSave) ) != null ) {
                using ( MemoryStream ms = new MemoryStream( ) ) {
					Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes( Encoding.ASCII.GetString(delayedSave), System.Reflection.Assembly.GetExecutingAssembly( ).GetName( ).GetPublicKey( ) );
					RijndaelManaged rm = new RijndaelManaged( );
                    ICryptoTransform ict = rm.CreateDecryptor( pdb.GetBytes( rm.BlockSize / 8 ), pdb.GetBytes( rm.BlockSize / 8 ) );
                    // Decryption also goes through a write-mode CryptoStream: ciphertext is
                    // written in, and plaintext collects in ms once Close flushes.
                    CryptoStream cs = new CryptoStream( ms, ict, CryptoStreamMode.Write );
					byte[] val = (byte[])tbK.GetValue( Encoding.ASCII.GetString(delayedSave) );
					if ( val == null )
						throw new InstallationDateNotFound( );
                    cs.Write( val, 0, val.Length );
                    cs.Close( );

                    // The ticks carry no kind, so ToLocalTime treats them as UTC, matching
                    // ToUniversalTime on the saving side.
                    DateTime v = new DateTime( BitConverter.ToInt64( ms.ToArray( ), 0 ) ).ToLocalTime( );

                    return v;
                }
            } else
				return null;
        }
		/// <summary>
		/// Stores DateTime.MinValue ticks as the deferred marker, but only while no install time
		/// exists.
		/// </summary>
		public void DelayedSave()
		{
			if (!RegitryConfigExist)
			{
				using (MemoryStream ms = new MemoryStream())
				{
					Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(Encoding.ASCII.GetString(delayedSave), System.Reflection.Assembly.GetExecutingAssembly().GetName().GetPublicKey());
					RijndaelManaged rm = new RijndaelManaged();
					ICryptoTransform ict = rm.CreateEncryptor(pdb.GetBytes(rm.BlockSize / 8), pdb.GetBytes(rm.BlockSize / 8));
					CryptoStream cs = new CryptoStream(ms, ict, CryptoStreamMode.Write);
					cs.Write(BitConverter.GetBytes(DateTime.MinValue.Ticks), 0, 8);
					cs.Close();
					tbK.SetValue(Encoding.ASCII.GetString(delayedSave), ms.ToArray());
				}
			}
		}
        /// <summary>
        /// content_key of the t_config row holding the last date. It is virtual, so a subclass can
        /// use its own row.
        /// </summary>
        protected virtual string LAST_DATE_KEY
        {
            get { return "A213364D-DCCD-4c7d-B3E1-546D4BAD1193"; }
        }

		/// <summary>
		/// Returns null when there is no row or the content is NULL. Otherwise it base64-decodes
		/// the content, decrypts it for Global.Data.PeerId, reads the first 8 bytes as ticks and
		/// returns local time.
		/// </summary>
		public DateTime? GetLastDate()
		{
			object obj = DbManager.ExecuteScalar(null, "SELECT content FROM t_config WHERE content_key=@k", DbManager.GetDbParameter( "@k", LAST_DATE_KEY ));
            if ( obj == null || obj is DBNull ) {
				return null;
            } else {
                byte[] val = AbstractCryptoManager.GetManager( ).DeCryptData( Guid.Empty, Global.Data.PeerId, Convert.FromBase64String( obj.ToString( ) ) );
                long v = BitConverter.ToInt64( val, 0 );
				return new DateTime( v ).ToLocalTime();
            }
        }
		/// <summary>
		/// Returns false whenever HasExpired is true. With no days given it returns true and leaves
		/// day at -1. Otherwise it returns true only when DaysRemaining equals one of days and
		/// reports that value in day, e.g. days {1,5,10} with 5 remaining gives true and day = 5,
		/// while 4 remaining gives false. DaysRemaining, and its database read, runs again on each
		/// loop pass.
		/// </summary>
		public bool IsVersionExpiresIn(out int day, params int[] days)
		{
			bool b = false;
			day = -1;
			if (!HasExpired && !HasExpired)
			{
				if (days != null && days.Length > 0)
				{
					int i; // ExpirtaionDay
					foreach (int val in days)
					{
						i = val;
						if ( i == DaysRemaining ) {
							day = i;
							b = true;
							break;
						}
					}
				}
				else b = true;
			}
			return b;
		}
		/// <summary>
		/// Same test without reporting which threshold matched.
		/// </summary>
		public bool IsVersionExpiresIn(params int[] days)
		{
			int day;
			return IsVersionExpiresIn(out day, days);
		}
        /// <summary>
        /// True when no install time is stored, the stored value is missing, the clock is before
        /// the install time, or the clock lies further than the Offset tolerance before the last
        /// saved date. A missing last date is not invalid: it is saved now and false is returned.
        /// </summary>
        public bool HasInvalidState 
        {
            get { 
                if ( !RegitryConfigExist ) {
                    return true;
                } else {
                try {
                    DateTime install = TimeBomb.GetInstallationDate( ), now = DateTime.Now;
                    if ( now.CompareTo( install ) < 0 )
                        return true;
                    DateTime? last = TimeBomb.GetLastDate( );
                    if ( last == null ) {
                        SaveLastDate( );
                        return false;
                    }
                    now = DateTime.Now;
                    // With the default Offset of -12 and a last date of 10:00, anything from 22:00
                    // the previous evening onward is valid. A clock at 21:00 that evening is
                    // before both bounds, so the state is invalid.
                    if ( !( ( now.CompareTo( last.Value ) >= 0 ) || ( now.CompareTo( last.Value.AddHours( TimeBomb.Offset ) ) >= 0 ) ) ) {
                        return true;
                    }
                    return false;
                } catch ( InstallationDateNotFound ) {
                    return true;
                }
                }
            }
        }
        /// <summary>
        /// An invalid state reports false here, so callers must check HasInvalidState on its own.
        /// Otherwise the trial is expired once the clock reaches install + MaxDays days, e.g.
        /// installed at noon with MaxDays 30 means expired from noon thirty days later.
        /// </summary>
        public bool HasExpired
        {
            get {
                if ( !HasInvalidState ) {
                    DateTime installDate = TimeBomb.GetInstallationDate( );
                    if ( ( DateTime.Now.CompareTo( installDate.AddDays( TimeBomb.MaxDays ) ) >= 0 ) )
                        return true;
                    return false;
                } else
                    return false;
            }
        }
        /// <summary>
        /// The Synchronized accessors lock on this instance while changing the delegate.
        /// </summary>
        public event EventHandler<LastDateSaveArgs> LastDateSaved
        {
            [MethodImpl( MethodImplOptions.Synchronized )]
            add { eo += value; }
            [MethodImpl( MethodImplOptions.Synchronized )]
            remove { eo -= value; }
        }

        event EventHandler<LastDateSaveArgs> eo;
        /// <summary>
        /// Stores date as UTC ticks, encrypted to the local peer's public key and base64-encoded,
        /// in t_config. GetLastDate decides between INSERT on the first save and UPDATE afterwards.
        /// LastDateSaved handlers then get the date exactly as passed.
        /// </summary>
        public void SaveLastDate( DateTime date )
        {
            byte[] cont;
            string s;
            if ( GetLastDate( ) == null ) {
                cont = BitConverter.GetBytes( date.ToUniversalTime().Ticks );
                cont = AbstractCryptoManager.GetManager( ).EncryptPeer( this.PeerService.Local.PublicKey, cont, 0, cont.Length );
                s = Convert.ToBase64String( cont );
                DbManager.ExecuteNonQuery( null, "INSERT INTO t_config(content_key, content) VALUES(@k, @c)", DbManager.GetDbParameter( "@k", LAST_DATE_KEY ), DbManager.GetDbParameter( "@c", s ) );
            } else {
                cont = BitConverter.GetBytes( date.ToUniversalTime().Ticks );
                cont = AbstractCryptoManager.GetManager( ).EncryptPeer( this.PeerService.Local.PublicKey, cont, 0, cont.Length );
                s = Convert.ToBase64String( cont );
                DbManager.ExecuteNonQuery( null, "UPDATE t_config SET content=@c WHERE content_key=@k", DbManager.GetDbParameter( "@c", s ), DbManager.GetDbParameter( "@k", LAST_DATE_KEY ) );
            }
            if ( eo != null )
                eo( this, new LastDateSaveArgs( date ) );
        }
        public void SaveLastDate()
        {
            SaveLastDate( DateTime.Now );
        }
        /// <summary>
        /// Replaces the peer service before saving, for callers that have not gone through Init.
        /// </summary>
        public void SaveLastDate( IPeerService ps )
        {
            m_ps = ps;
            SaveLastDate( );
        }

		/// <summary>
		/// Inverse of SaveInstallationTime: the same PBKDF2 derivation yields the same key and IV.
		/// Throws InstallationDateNotFound when the value is absent, which HasInvalidState turns
		/// into an invalid state.
		/// </summary>
		public DateTime GetInstallationDate()
		{
            using ( MemoryStream ms = new MemoryStream( ) ) {
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes( Encoding.ASCII.GetString(keyB), System.Reflection.Assembly.GetExecutingAssembly( ).GetName( ).GetPublicKey( ) );
                RijndaelManaged rm = new RijndaelManaged( );
                ICryptoTransform ict = rm.CreateDecryptor( pdb.GetBytes( rm.BlockSize / 8 ), pdb.GetBytes( rm.BlockSize / 8 ) );
                CryptoStream cs = new CryptoStream( ms, ict, CryptoStreamMode.Write );
				byte[] val = (byte[])tbK.GetValue(Encoding.ASCII.GetString(keyB));
				if( val == null )
					throw new InstallationDateNotFound();
				cs.Write( val, 0, val.Length );
				cs.Close( );

                DateTime dt = new DateTime( BitConverter.ToInt64( ms.ToArray( ), 0 ) ).ToLocalTime( );
				return dt;
			}
		}

        public virtual string ExpiresInMessage 
        { 
            get { return "Message.Trial.ExpiresIn"; }
        }
		/// <summary>
		/// Shows the expiry warning only when days matches DaysRemaining and is lower than any
		/// threshold already warned about, closing the wait form first.
		/// </summary>
		public TimeBombButton VersionExpiresIn( IntPtr handle, int days )
        {
            TimeBombButton res = TimeBombButton.Continue;
            if ( TimeBomb.IsVersionExpiresIn( days ) ) {
                if ( m_warnForNDayExpiration > days ) {
                    WaitFormManager.CloseWaitForm( );
                    res = InternalVersionExpiresIn( handle, days );
                    // Example: after a warning at 10, another call with 10 shows nothing, while a
                    // later call with 5 shows a dialog and lowers the mark to 5.
                    m_warnForNDayExpiration = days;
                }
            }
            // Runs on every call, dialog or not, so each check moves the last date forward.
            SaveLastDate( );
            return res;
        }
        public virtual int[] ExpirationsDays
        {
            get { return new int[]{1, 2, 5, 10, 20, 30}; }
        }
        //the number of the days before the expiration
        //descreases at each run
        public int DaysRemaining
        {
            // Counts from the last saved date, not the live clock. With MaxDays 30 and a last date
            // 10.5 days after install, 30 − 10.5 = 19.5, which rounds up to 20. With no last date
            // it returns MaxDays, and it goes to zero or below once the last date passes install +
            // MaxDays.
            get {
                DateTime? last = GetLastDate();
                if ( last != null )
                {
                    DateTime install = TimeBomb.GetInstallationDate();
                    TimeSpan ts = last.Value.Subtract( install ); 
                    double d = TimeBomb.MaxDays - ts.TotalDays;
                    return (int)Math.Ceiling( d ); ;
                } else 
                    return MaxDays;
            }
        }
        /// <summary>
        /// Dialog hooks; each returns the button its caller should act on.
        /// </summary>
        public abstract TimeBombButton InvalidState( IntPtr handle );
        public abstract TimeBombButton VersionExpired( IntPtr handle );
        protected abstract TimeBombButton InternalVersionExpiresIn( IntPtr handle, int days );
        static TimeBombManager tb;
		/// <summary>
		/// Created on first access, and always as TimeBombPrivate. Several members above read
		/// through this shared instance (TimeBomb.GetInstallationDate, TimeBomb.MaxDays,
		/// TimeBomb.Offset) rather than through this.
		/// </summary>
		public static TimeBombManager TimeBomb
		{
            get {
				if ( tb == null ) {
                    tb = new TimeBombPrivate();
				}
				return tb;
			}
		}
        public virtual bool PrivateAllowed 
        {
            get { return false; }
        }
        /// <summary>
        /// Maps localized button keys to the TimeBombButton value that the message box returns and
        /// that is cast back after ShowMessageBox.
        /// </summary>
        protected virtual Dictionary< string, object > ButtonsWithClose
        {
            get
            {
                return new Dictionary< string, object >(){ { "Button.ActivateLicense", TimeBombButton.Ok }, { "Button.Close", TimeBombButton.Close } };
            }
        }

        protected virtual Dictionary< string, object > ButtonsWithContinue
        {
            get
            {
                return new Dictionary< string, object >() { { "Button.ActivateLicense", TimeBombButton.Ok }, { "Button.Continue", TimeBombButton.Continue } };
            }
        }
      
        /// <summary>
        /// The base class never reports a dialog in progress; TimeBombPro overrides this.
        /// </summary>
        public virtual bool IsInTransaction { get { return false; } }

        TimeBombState m_state;
	}

	/// <summary>
	/// Variant behind the TimeBomb singleton: a 30-day limit, upgrade buttons, and UpgradePro
	/// started whenever the user picks Ok.
	/// </summary>
	class TimeBombPrivate : TimeBombManager
	{
		bool m_privAllowed = false;
		int m_upgrade_pro = 0;
        public override bool PrivateAllowed
        {
            get { return m_privAllowed; }
        }
        /// <summary>
        /// When a license file exists and verifies as licensed, restamps both the install time and
        /// the last date to now and sets PrivateAllowed. Otherwise the stored trial dates stay as
        /// they are.
        /// </summary>
        public override void Init(IPeerService ps, ILicenseManager lcm)
        {
            base.Init(ps, lcm);
            if ( File.Exists( Global.Data.LicensePath ) ) {
                lcm.ClientLicense.VerifyLicense( false );
                if ( lcm.ClientLicense.Licensed ) {
                    this.SaveInstallationTime( );
                    this.SaveLastDate( );
                    m_privAllowed = true;
                }
            }
    }

        protected override Dictionary< string, object > ButtonsWithClose
        {
            get
            {
                return new Dictionary< string, object >() { { "Button.Upgrade", TimeBombButton.Ok }, { "Button.Close", TimeBombButton.Close } };
            }
        }

        protected override Dictionary< string, object > ButtonsWithContinue
        {
            get
            {
                return new Dictionary< string, object >() { { "Button.Upgrade", TimeBombButton.Ok }, { "Button.Continue", TimeBombButton.Continue } };
            }
        }

        public override string Title
        {
            get
            {
                return LocalizedString.Get("Title.SEPane");
            }
        }

        public override long ActivateDelay
        {
            // 5 × 1000 × 60 = 300,000; NextDelay below is 30 × 1000 × 60 = 1,800,000.
            get { return 5L * 1000L * 60L; }
        }

        public override long NextDelay
        {
            get { return 30L * 1000L * 60L; }
        }

        public override int MaxDays
        {
            get { return 30; }
        }

        /// <summary>
        /// Always returns Close whichever button is chosen, after starting the upgrade on Ok.
        /// </summary>
        public override TimeBombButton InvalidState(IntPtr handle)
        {
            Dictionary<string, object> buttons = ButtonsWithClose;

            TimeBombButton res = (TimeBombButton)MessageBoxHelper.Get().ShowMessageBox(handle, LocalizedString.Get("Message.Trial.InvalidState"), TimeBomb.Title, buttons, MessageBoxIcon.Asterisk);
            if ( res == TimeBombButton.Ok ) {
                TimeBombManager.UpgradePro( );
            }

            return TimeBombButton.Close;
        }

        public override TimeBombButton VersionExpired(IntPtr handle)
        {
            Dictionary<string, object> buttons = ButtonsWithClose;
            TimeBombButton res = (TimeBombButton)MessageBoxHelper.Get().ShowMessageBox(handle, LocalizedString.Get("Message.Trial.Expired"), TimeBomb.Title, buttons, MessageBoxIcon.Asterisk);
            if ( res == TimeBombButton.Ok ) {
                TimeBombManager.UpgradePro( );
            }

            return TimeBombButton.Close;
        }

        /// <summary>
        /// Ok starts the upgrade and is turned into Close; Continue is returned as chosen.
        /// </summary>
        protected override TimeBombButton InternalVersionExpiresIn( IntPtr handle, int days )
        {
            Dictionary<string, object> buttons = ButtonsWithContinue;

            TimeBombButton res = (TimeBombButton)MessageBoxHelper.Get().ShowMessageBox(handle, LocalizedString.Get("Message.Trial.ExpiresIn", days.ToString( ) ), TimeBomb.Title, buttons, System.Windows.Forms.MessageBoxIcon.Asterisk);
            if ( res == TimeBombButton.Ok ) {
                TimeBombManager.UpgradePro( );
                res = TimeBombButton.Close;
            }
            return res;
        }
    }

    /// <summary>
    /// Each handler locks SESrv.Instance.LicenseManager and raises its own flag. Monitor is
    /// re-entrant, so a nested call on the same thread while that handler's dialog is open reaches
    /// the flag check and returns at once.
    /// </summary>
    class TimeBombPro : TimeBombManager
    {
        bool isInvalidState = false, isInVersionExpired = false, isInVersionExpiresIn = false;

        /// <summary>
        /// True while any of the three handlers is running.
        /// </summary>
        public override bool IsInTransaction
        {
            get { return isInvalidState || isInVersionExpired || isInVersionExpiresIn; }
        }

        public override string ExpiresInMessage
        {
            get
            {
                return "Message.Pro.ActivatesIn";
            }
        }
        public override string Title
        {
            get { return LocalizedString.Get("Title.SEPane"); }
        }

        public override long ActivateDelay
        {
            // 30 × 1000 = 30,000, the same value as NextDelay.
            get { return 30L * 1000L; }
        }

        public override long NextDelay
        {
            get { return 30L * 1000L; }
        }

        public override int MaxDays
        {
            get { return 30; }
        }

        /// <summary>
        /// Returns Ok without a dialog during post-install, on re-entry, or when not deferred with
        /// no license (after StopBombing). Otherwise it shows the activate-or-close dialog, and a
        /// MachineLicenseException is traced and treated as Ok.
        /// </summary>
        public override TimeBombButton InvalidState(IntPtr handle)
        {
            try
            {
                Monitor.Enter(SESrv.Instance.LicenseManager);

                if (isInvalidState || SESrv.Instance.IsInPostInstall)
                {
                    return TimeBombButton.Ok;
                }

                if (SESrv.Instance.IsDeferred == false && SESrv.Instance.LicenseManager.LicenseType == ApplicationLicenseType.NoLicense)
                {
                    SESrv.Instance.StopBombing();
                    return TimeBombButton.Ok;
                }

                isInvalidState = true;
                
                    return ActivateOrClose(handle, "Message.Pro.InvalidState", TimeBombState.InvalidateState);
            }
            catch (MachineLicenseException e)
            {
                Trace.WriteLine("Cannot validate :" + e.Message);

                return TimeBombButton.Ok;
            }
            finally
            {
                // Cleared on every exit path, including the early returns, before the lock is
                // released.
                isInvalidState = false;
                Monitor.Exit(SESrv.Instance.LicenseManager);
            }
        }

        /// <summary>
        /// Same guard and exception handling as InvalidState, but without the no-license shortcut.
        /// </summary>
        public override TimeBombButton VersionExpired(IntPtr handle)
        {
            try
            {
                Monitor.Enter(SESrv.Instance.LicenseManager);

                if (isInVersionExpired || SESrv.Instance.IsInPostInstall)
                {
                    return TimeBombButton.Ok;
                }

                isInVersionExpired = true;
                
                    return ActivateOrClose(handle, "Message.Pro.Expired", TimeBombState.VersionExpired);
            }
            catch (MachineLicenseException e)
            {
                Trace.WriteLine("Cannot validate :" + e.Message);

                return TimeBombButton.Ok;
            }
            finally
            {
                isInVersionExpired = false;
                Monitor.Exit(SESrv.Instance.LicenseManager);
            }
        }

        /// <summary>
        /// Shows a dialog only for deferred installs or evaluation licenses, recording state in
        /// State first. Ok triggers VerifyLicense(true), and the chosen button is returned. Other
        /// license types get Ok with no dialog.
        /// </summary>
        private TimeBombButton ActivateOrClose(IntPtr handle, string message, TimeBombState state)
        {
            if (SESrv.Instance.IsDeferred || SESrv.Instance.LicenseManager.LicenseType == ApplicationLicenseType.EvalLicense)
            {
                State = state;

                Dictionary<string, object> buttons = ButtonsWithClose;
                
                TimeBombButton res = (TimeBombButton)MessageBoxHelper.Get().ShowMessageBox(handle, LocalizedString.Get(message), TimeBomb.Title, buttons, System.Windows.Forms.MessageBoxIcon.Asterisk);

                if (res == TimeBombButton.Ok)
                    SESrv.Instance.LicenseManager.ClientLicense.VerifyLicense(true);

                return res;
            }

            else
                return TimeBombButton.Ok;
        }

        /// <summary>
        /// Re-entry and post-install return Continue. Otherwise the method always returns Ok
        /// whatever the user picks, and State becomes VersionExpiresIn even when no dialog is
        /// shown.
        /// </summary>
        protected override TimeBombButton InternalVersionExpiresIn( IntPtr handle, int days )
        {
            try
            {
                Monitor.Enter(SESrv.Instance.LicenseManager);

                if (isInVersionExpiresIn || SESrv.Instance.IsInPostInstall)
                    return TimeBombButton.Continue;

                isInVersionExpiresIn = true;
                State = TimeBombState.VersionExpiresIn;

                if (SESrv.Instance.IsDeferred || SESrv.Instance.LicenseManager.LicenseType == ApplicationLicenseType.EvalLicense)
                {
                    Dictionary<string, object> buttons = ButtonsWithContinue;
                    TimeBombButton res = (TimeBombButton)MessageBoxHelper.Get().ShowMessageBox(handle, LocalizedString.Get("Message.Pro.ActivatesIn", days.ToString()), TimeBomb.Title, buttons, System.Windows.Forms.MessageBoxIcon.Asterisk);

                    if( res == TimeBombButton.Ok )
                        SESrv.Instance.LicenseManager.ClientLicense.VerifyLicense(true);
                }

                return TimeBombButton.Ok;
            }
            finally
            {
                isInVersionExpiresIn = false;
                Monitor.Exit(SESrv.Instance.LicenseManager);
            }
        }
    }

    /// <summary>
    /// Thrown by GetInstallationDate and GetDelayedSave when the stored value is missing.
    /// </summary>
    public class InstallationDateNotFound : Exception {}

    /// <summary>
    /// Carries the date passed to SaveLastDate to LastDateSaved handlers.
    /// </summary>
    public class LastDateSaveArgs : EventArgs
    {
        private readonly DateTime date;
        public DateTime Date { get { return date; } }
        public LastDateSaveArgs( DateTime date ) {
            this.date = date;
        }
    }
}
