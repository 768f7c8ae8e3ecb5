// Stand-in for Mono.Security.Protocol.Tls.SslClientStream (old Mono.Security, not in Mono 6.8):
// the members 038 RalsaTix calls, over System.Net.Security.SslStream. As in the original, the
// handshake runs on the first read or write, so the validation delegate can be set after construction.
using System;
using System.IO;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace Mono.Security.Protocol.Tls
{
    public enum SecurityProtocolType
    {
        Default = -1073741824,
        Ssl2 = 12,
        Ssl3 = 48,
        Tls = 192
    }

    public delegate bool CertificateValidationCallback(X509Certificate certificate, int[] certificateErrors);

    public class SslClientStream : Stream
    {
        // Error codes handed to the validation delegate (the Win32 values the original reports).
        const int CERT_E_CN_NO_MATCH = -2146762481;
        const int CERT_E_UNTRUSTEDROOT = -2146762487;
        const int TRUST_E_NOSIGNATURE = -2146762496;

        readonly SslStream ssl;
        readonly string targetHost;
        readonly SslProtocols protocols;
        readonly X509CertificateCollection clientCertificates;
        readonly object handshakeLock = new object();
        bool authenticated;

        public CertificateValidationCallback ServerCertValidationDelegate;

        public SslClientStream(Stream stream, string targetHost, bool ownsStream,
            SecurityProtocolType securityProtocolType, X509CertificateCollection clientCertificates)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            if (targetHost == null) throw new ArgumentNullException("targetHost");
            this.targetHost = targetHost;
            this.clientCertificates = clientCertificates ?? new X509CertificateCollection();
            switch (securityProtocolType)
            {
                case SecurityProtocolType.Ssl3: protocols = SslProtocols.Ssl3; break;
                case SecurityProtocolType.Tls: protocols = SslProtocols.Tls; break;
                default: protocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12; break;
            }
            ssl = new SslStream(stream, !ownsStream, Validate);
        }

        bool Validate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            int[] codes = new int[0];
            // Mono reports no name mismatch once the chain is in error: the name is checked here
            if (certificate != null && string.Compare(new X509Certificate2(certificate).GetNameInfo(X509NameType.DnsName, false), targetHost, StringComparison.OrdinalIgnoreCase) != 0)
                errors |= SslPolicyErrors.RemoteCertificateNameMismatch;
            if (errors != SslPolicyErrors.None)
            {
                var l = new System.Collections.Generic.List<int>();
                if ((errors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0) l.Add(CERT_E_CN_NO_MATCH);
                if ((errors & SslPolicyErrors.RemoteCertificateChainErrors) != 0) l.Add(CERT_E_UNTRUSTEDROOT);
                if ((errors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0) l.Add(TRUST_E_NOSIGNATURE);
                codes = l.ToArray();
            }
            if (ServerCertValidationDelegate != null)
                return certificate != null && ServerCertValidationDelegate(certificate, codes);
            return errors == SslPolicyErrors.None;
        }

        void Handshake()
        {
            if (authenticated) return;
            lock (handshakeLock)
            {
                if (authenticated) return;
                ssl.AuthenticateAsClient(targetHost, clientCertificates, protocols, false);
                authenticated = true;
            }
        }

        public override bool CanRead { get { return ssl.CanRead; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return ssl.CanWrite; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            Handshake();
            return ssl.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            Handshake();
            ssl.Write(buffer, offset, count);
        }

        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            Handshake();
            return ssl.BeginWrite(buffer, offset, count, callback, state);
        }

        public override void EndWrite(IAsyncResult asyncResult)
        {
            ssl.EndWrite(asyncResult);
        }

        public override void Flush()
        {
            if (authenticated) ssl.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) ssl.Dispose();
            base.Dispose(disposing);
        }
    }
}
