/*
 * Collects notices about documents that other peers create or check in, and mails them as one
 * digest to a single configured address once a quiet period has passed. The remote server calls
 * Init and then Load, which registers the plugin as an event listener. Each qualifying event
 * appends a dated entry to a buffer and restarts a one-shot timer, so the mail goes out only after
 * maxWaitTime minutes with no new events. The timer callback, Unload and OnEventRaised share the
 * buffer and timer under one lock. Settings travel as strings through GetValue and SetValue, with
 * SMTP credentials encrypted for the local peer and Base64-encoded.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.Net.Mail;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using SEC = Com.EltaNex.Common.Configuration;
using SES = Com.EltaNex.Common.ToolBox.Security;
using SL = Com.EltaNex.Common.Localization;

using EdSyncP = ZalreTix.Common.Plugin;
using EdSyncR = ZalreTix.Remote;
using EdSyncRS = ZalreTix.Remote.Server;
using EdSyncRD = ZalreTix.Remote.Dto;
using EdSyncREA = ZalreTix.Remote.EventArgument;

namespace ZalreTix.Mail {
    using Com.EltaNex.Common.Configuration;
    using ZalreTix.Remote.Server;

    [ConfigTypeName("_MailMgr")]
    public class MailerPlugin : EdSyncP.IPlugin, EdSyncP.IEventListener, IDisposable, IInitializable {

        /// <summary>
        /// Default quiet period in minutes. It is multiplied by 60000 when the timer is armed, so
        /// 60 gives 3,600,000 ms.
        /// </summary>
        private const int MAX_WAITING_TIME = 60;
        /// <summary>
        /// Joins the user name and password into one string. SetValue splits at the first
        /// occurrence, so the user name must not contain it, though the password may.
        /// </summary>
        internal const string CREDS_SEPARATOR = "]\\@/[";

        /// <summary>
        /// Set by Init. Load and both credential paths dereference it, so Init must run first.
        /// </summary>
        private EdSyncR.Server.RemoteServer srv = null;
        /// <summary>
        /// Created lazily by SetValue for "Server", "Secured", "Creds" or "SmtpCreds". While it is
        /// null, events are dropped and nothing is sent.
        /// </summary>
        private System.Net.Mail.SmtpClient SMTPSrv;
        private string email;
        /// <summary>
        /// Set by Unload. Once set, MailSender discards any pending digest and Dispose does
        /// nothing.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Only these two event types are advertised through EventsListened, and OnEventRaised
        /// builds text for no others.
        /// </summary>
        private readonly List<EventType> events = new List<EventType>(new EventType[] { EventType.DocumentCreated, EventType.DocumentCheckedIn });
        /// <summary>
        /// Guards sb, sendTimer and disposed across the event thread, the timer's thread-pool
        /// thread and Unload.
        /// </summary>
        private readonly object syncLock = new object();

        /// <summary>
        /// Digest buffer: entries accumulate here until MailSender sends the mail and clears it.
        /// </summary>
        private readonly StringBuilder sb = new StringBuilder();
        /// <summary>
        /// Null means no digest is pending. MailSender and Unload reset it to null.
        /// </summary>
        private System.Threading.Timer sendTimer = null;
        private bool enabled = true;
        /// <summary>
        /// Parsed "Secured" value. SendMailTo uses it to decide on SSL and the custom certificate
        /// check.
        /// </summary>
        private bool ssl = false;

        private int maxWaitTime = MAX_WAITING_TIME;

        public MailerPlugin() { }

        public event EventHandler<EdSyncP.ErrorMessageEventArgs> ErrorOccured;

        /// <summary>
        /// Traces the message key, or the exception text when msg is null, and then raises
        /// ErrorOccured.
        /// </summary>
        private void OnErrorOccured(string msg, Exception ex) {
            Trace.WriteLine(msg ?? string.Concat(ex));
            if (ErrorOccured != null) ErrorOccured(this, new EdSyncP.ErrorMessageEventArgs(ex, msg));
        }

        #region IPlugin interface
        string EdSyncP.IPlugin.Name {
            get { return "Mailer Plugin"; }
        }

        /// <summary>
        /// Loads persisted settings into this object through SetValue. A failure is reported
        /// through ErrorOccured rather than thrown, which keeps whatever settings were applied
        /// before it.
        /// </summary>
        public void Init(EdSyncRS.RemoteServer _srv) {
            srv = _srv;
            try {
                SEC.Initializer.LoadState(this);
            } catch (Exception e) {
                OnErrorOccured("Message.Mailer.InitFailed", e);
            }
        }   

        public void Load() {
            srv.RegisterEventListener(this);
        }

        /// <summary>
        /// Stops the timer and calls MailSender directly, so a pending digest is flushed before
        /// disposed is set. The order matters because MailSender returns early once disposed is
        /// true. The nested lock succeeds because the lock is reentrant on the same thread.
        /// </summary>
        public void Unload() {
            lock (syncLock) {
                if (srv != null) srv.UnregisterEventListener(this);
                if( sendTimer != null ) {
                    sendTimer.Change( Timeout.Infinite, Timeout.Infinite );
                    sendTimer = null;
                    MailSender( null );
                }
                disposed = true;
            }
        }

        public IList<EventType> EventsListened {
            get { return events; }
        }

        public void OnEventRaised(EventType et, EventArgs args) {

            // Checked before the lock. Without a client, host or address, the event is dropped
            // rather than buffered.
            if (!this.enabled || SMTPSrv == null || SMTPSrv.Host == null || string.IsNullOrEmpty( this.email )) return;

            EdSyncRD.XPeer localPeer = srv.PeerService.GetLocalPeer();

            string str;
            lock (syncLock) {
                str = null;
                EdSyncREA.XDocumentEventArgs eventArgs = null;
                try {
                    DateTime eventDateUTC = DateTime.MinValue;
                    switch( et ) {
                        case EventType.DocumentCreated:
                            eventArgs = args as EdSyncREA.XDocumentEventArgs;
                            // Events whose peer is the local peer are skipped, so only changes
                            // made by other peers are reported.
                            if (eventArgs != null && eventArgs.Peer.Id != localPeer.Id) {
                                eventDateUTC = eventArgs.Document.DateUpdate.ToLocalTime();
                                str = SL.LocalizedString.Get( "doc_created", eventArgs.Document.Name, eventArgs.Peer.Name );
                            }
                            break;
                        case EventType.DocumentCheckedIn:
                            eventArgs = args as EdSyncREA.XDocumentEventArgs;
                            if (eventArgs != null && eventArgs.Peer.Id != localPeer.Id) {
                                eventDateUTC = eventArgs.Document.DateUpdate.ToLocalTime();
                                // The version is appended to the name, so "a.txt" at version 3
                                // becomes "a.txt(v3)".
                                str = SL.LocalizedString.Get("doc_checkin",eventArgs.Document.Name + "(v" + eventArgs.Document.Version + ")", eventArgs.Peer.Name, eventArgs.Message);
                            }
                            break;
                    }

                    // str stays null for other event types and local-peer events, so those neither
                    // add text nor touch the timer.
                    if( str != null ) {
                        if( sb.Length > 0 ) {
                            sb.AppendLine();
                        }
                        // Falls back to the current time when no event date was taken.
                        if( eventDateUTC == DateTime.MinValue)
                            eventDateUTC = DateTime.Now;
                        // The localized "Format.Date.Long" string is embedded as the format of the
                        // composite item.
                        sb.AppendFormat( "{0:" + SL.LocalizedString.Get("Format.Date.Long") + "} - ",eventDateUTC );
                        sb.AppendLine( str );
                        sb.Append( SL.LocalizedString.Get( "Mail.ZalreTix.Location" ) );
                        sb.Append( ": " );
                        sb.AppendLine( eventArgs.Document.SEFullPath );

                        // Each new entry pushes the send back by the full wait. With 60 minutes, a
                        // last event at 10:00 sends at 11:00, and events arriving less than an
                        // hour apart keep postponing the mail.
                        if (sendTimer == null)
                            sendTimer = new System.Threading.Timer(new System.Threading.TimerCallback(MailSender), null, maxWaitTime * 60000, Timeout.Infinite);
                        else
                            sendTimer.Change(maxWaitTime * 60000, Timeout.Infinite);
                    }
                } catch (Exception e) {
                    // Errors here are only traced and are not raised through ErrorOccured.
                    Trace.WriteLine("OnEventRaised Error: " + e);
                }
            }
        }
        #endregion

        #region IDisposable interface
        public void Dispose() {
            if (!disposed) Unload();
        }
        #endregion

        #region Mail sender
        /// <summary>
        /// Thread function used when timeout expired
        /// </summary>
        private void MailSender( object state )
        {
            // Runs on a thread-pool thread when the timer fires, or synchronously from Unload.
            lock( syncLock ) {
                try {
                    if( disposed || sb.Length == 0 ) return;
                    SendMailTo(SL.LocalizedString.Get("Mail.ChangesMail.Subject"), SL.LocalizedString.Get("Mail.ChangesMail.Body", sb.ToString()));
                } catch( Exception e ) {
                    OnErrorOccured("Message.Mail.Send.Fail", e);
                } finally {
                    // Runs in finally, so a failed send drops that digest instead of retrying it.
                    // The next event starts a fresh timer.
                    sb.Remove( 0, sb.Length );
                    sendTimer = null;
                }
            }
        }

        #endregion


        #region IInitializable Members

        public event EventHandler<PropertyChangeEventArgs> PropertyChanged;

        List<string> propertyKeys;

        /// <summary>
        /// Built once and cached. "Host", "Port", "Username" and "Creds" are handled by GetValue or
        /// SetValue but are not in this list.
        /// </summary>
        public List<string> GetPropertyKeys() {
            if (propertyKeys == null) {
                propertyKeys = new List<string>();

                propertyKeys.Add("Enable");
                propertyKeys.Add("Email");
                propertyKeys.Add("Server");
                propertyKeys.Add("Secured");
                propertyKeys.Add("SmtpCreds");
                propertyKeys.Add("MaxWaitingTime");
            }
            return propertyKeys;
        }

        public string GetValue(string key) {
            if (string.IsNullOrEmpty(key)) throw new ArgumentNullException();

            switch (key) {
                case "Enable":
                    return this.enabled.ToString();
                case "Email":
                    return this.email;
                case "Server":
                    // Returned as "host:port", the same shape SetValue parses for "Server".
                    return SMTPSrv == null ? null : SMTPSrv.Host + ":" + SMTPSrv.Port;
                case "Host":
                    return SMTPSrv.Host;
                case "Port":
                    return SMTPSrv.Port.ToString();
                case "Secured":
                    // Before any SMTP client exists, the stored flag is reported instead.
                    return this.SMTPSrv == null ? this.ssl.ToString() : this.SMTPSrv.EnableSsl.ToString();
                case "SmtpCreds":
                    if (SMTPSrv != null && SMTPSrv.Credentials != null) {
                        NetworkCredential cred = SMTPSrv.Credentials.GetCredential(SMTPSrv.Host, SMTPSrv.Port, "");
                        if (cred != null) {
                            // The plaintext is user name, separator and password, encrypted for
                            // the local peer's public key and then Base64-encoded. SetValue
                            // "SmtpCreds" reverses these steps using the peer's Properties.
                            byte[] data = Encoding.UTF8.GetBytes(cred.UserName + CREDS_SEPARATOR + cred.Password);
                            data = SES.Cryptography.AbstractCryptoManager.GetManager().EncryptPeer(this.srv.PeerService.GetLocalPeer().PublicKey, data, 0, data.Length);
                            return Convert.ToBase64String(data);
                        }
                    }
                    return null;
                case "Username":
                    if (SMTPSrv.Credentials != null) {
                        NetworkCredential cred = SMTPSrv.Credentials.GetCredential(SMTPSrv.Host, SMTPSrv.Port, "");
                        return cred.UserName;
                    }
                    return null;
                case "MaxWaitingTime":
                    return maxWaitTime.ToString();
                default:
                    return null;
            }
        }

        public void SetValue(string key, string value) {
            if (string.IsNullOrEmpty(key)) throw new ArgumentNullException();

            switch (key) {
                case "Enable":
                    // Any non-empty value other than "False" in any case enables the plugin, so
                    // "no" enables it while null, empty or "false" disable it.
                    if (!string.IsNullOrEmpty(value) && !bool.FalseString.Equals(value, StringComparison.InvariantCultureIgnoreCase))
                        this.enabled = true;
                    else
                        this.enabled = false;
                    break;
                case "Email":
                    // An empty value keeps the previous address.
                    if (!string.IsNullOrEmpty(value)) this.email = value;
                    break;
                case "Server":
                    // Expects "host:port"; for example "relay:587" gives host "relay" and port
                    // 587. A missing or leading colon, an empty host, or a non-numeric or
                    // non-positive port returns early and leaves the client unchanged.
                    if (!string.IsNullOrEmpty(value)) {
                        int idx = value.IndexOf(':');
                        if (idx <= 0) return;

                        string server = value.Substring(0, idx).Trim();
                        if (string.IsNullOrEmpty(server)) return;

                        value = value.Substring(idx + 1).Trim();
                        int port;

                        if (string.IsNullOrEmpty(value) || !int.TryParse(value, out port) || port <= 0) return;
                        if (SMTPSrv == null) SMTPSrv = new SmtpClient(server, port);
                        else {
                            SMTPSrv.Host = server;
                            SMTPSrv.Port = port;
                        }
                    }
                    break;
                case "Secured":
                    // TryParse writes into ssl first. A null or unparseable value ends up as
                    // false.
                    this.ssl = bool.TryParse(value ?? string.Empty, out this.ssl) ? this.ssl : false;
                    if (SMTPSrv == null) SMTPSrv = new SmtpClient();
                    SMTPSrv.EnableSsl = this.ssl;
                    break;
                // Takes plain user name, separator and password, without encryption, and stores
                // them with auth type "smtp". An empty value clears the credentials, and a value
                // without the separator throws.
                case "Creds":
                    if (SMTPSrv == null) SMTPSrv = new SmtpClient();
                    if (string.IsNullOrEmpty(value))
                        SMTPSrv.Credentials = null;
                    else {
                        int index = value.IndexOf(CREDS_SEPARATOR);
                        if (index == -1) throw new ArgumentException("credentials");

                        SMTPSrv.Credentials = new System.Net.NetworkCredential(value.Substring(0, index), value.Substring(index + CREDS_SEPARATOR.Length), "smtp");
                    }
                    break;
                case "SmtpCreds":
                    if (value != null) {
                        if (SMTPSrv == null) SMTPSrv = new SmtpClient();

                        byte[] data = Convert.FromBase64String(value);
                        // Decrypts with the local peer's Properties, the counterpart of encrypting
                        // with its PublicKey in GetValue.
                        data = SES.Cryptography.AbstractCryptoManager.GetManager().DecryptPeer(this.srv.PeerService.GetLocalPeer().Properties, data, 0, data.Length);
                        string str = Encoding.UTF8.GetString(data);
                        int index = str.IndexOf(CREDS_SEPARATOR);
                        if (index == -1) throw new ArgumentException("credentials");

                        SMTPSrv.Credentials = new System.Net.NetworkCredential(str.Substring(0, index), str.Substring(index + CREDS_SEPARATOR.Length));
                    }
                    break;
                case "MaxWaitingTime":
                    // Zero, negative or unparseable values reset the wait to 60 minutes. A pending
                    // timer is re-armed so the new wait counts from now.
                    if (!int.TryParse(value ?? string.Empty, out maxWaitTime) || maxWaitTime <= 0) maxWaitTime = MAX_WAITING_TIME;
                    if (sendTimer != null) sendTimer.Change(maxWaitTime * 60000, Timeout.Infinite);
                    break;
                default:
                    // Unknown keys throw here, whereas GetValue returns null for them.
                    throw new ArgumentException();
            }
        }

        public bool IsPersistent(string key) {
            return true;
        }

        public void BeginInit() {
        }

        public void EndInit() {
        }

        public List<IInitializable> GetIInitializableList() {
            return null;
        }
        string IInitializable.Name {
            get { return "MailMgr"; }
        }
        #endregion

        /// <summary>
        /// Sends one message from and to the configured address. With SSL on, it swaps the
        /// process-wide ServicePointManager certificate callback and restores the previous one in
        /// finally.
        /// </summary>
        internal void SendMailTo(string subject, string body) {
            if (!this.enabled || SMTPSrv == null || SMTPSrv.Host == null || string.IsNullOrEmpty( this.email )) return;
            RemoteCertificateValidationCallback cb = null;
            bool cbSave = false;
            try {
                if (this.ssl) {
                    cb = ServicePointManager.ServerCertificateValidationCallback;
                    cbSave = true;
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(MailerServerCertificateValidationCallback);
                    this.SMTPSrv.EnableSsl = true;
                }
                try {
                    SMTPSrv.Send(this.email, this.email, subject, body);
                } catch (SmtpException se) {
                    // Applies only when SSL is on, credentials are set and the SMTP failure
                    // message contains "5.7.1". It retries once with "@" and the host appended to
                    // the user name, so "bob" on host "relay" becomes "bob@relay". The original
                    // credentials are restored either way, and other failures are rethrown.
                    if (ssl && this.SMTPSrv.Credentials != null && se.Message.Contains("5.7.1")) {
                        // Maybe the server needs the credentials as the form "username@domain-server"
                        NetworkCredential sv = SMTPSrv.Credentials.GetCredential(this.SMTPSrv.Host, this.SMTPSrv.Port, "");
                        try {
                            SMTPSrv.Credentials = new NetworkCredential(sv.UserName + "@" + this.SMTPSrv.Host, sv.Password);
                            SMTPSrv.Send(this.email, this.email, subject, body);
                        } finally {
                            SMTPSrv.Credentials = sv;
                        }
                    } else throw se;
                }
            } finally {
                if (cbSave) ServicePointManager.ServerCertificateValidationCallback = cb;
            }
        }

        /// <summary>
        /// Accepts the server certificate only when there are no SslPolicyErrors.
        /// </summary>
        private bool MailerServerCertificateValidationCallback(object s, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Value in minutes. SetValue keeps it positive.
        /// </summary>
        internal int MaxWaitTime {
            get {
                return maxWaitTime;
            }
        }
    }
}
