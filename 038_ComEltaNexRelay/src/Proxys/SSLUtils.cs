using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace Com.EltaNex.Relay.Proxys
{
    public static class SSLUtils
    {
        /// <summary>
        /// The certificate error for a name that does not match the host, written as a signed int.
        /// </summary>
        const int CERT_E_CN_NO_MATCH = -2146762481;

        /// <summary>
        /// Reads exactly count bytes; false when the stream ends first.
        /// </summary>
        public static bool SecureSSLRead(Stream s, byte[] buffer, int offset, int count)
        {
            // A null stream returns false instead of throwing.
            if (s == null)
                return false;
            while (count > 0)
            {
                int n = s.Read(buffer, offset, count);
                // A read of 0 means the stream has ended; the buffer may already be partly filled
                // when false is returned.
                if (n <= 0)
                    return false;
                offset += n;
                count -= n;
            }
            return true;
        }

        public static bool IsConnectionResetByPeerEx(Exception e)
        {
            // Walks the whole InnerException chain, so a reset wrapped in an IOException or
            // similar is still found.
            for (; e != null; e = e.InnerException)
            {
                SocketException se = e as SocketException;
                if (se != null && (se.SocketErrorCode == SocketError.ConnectionReset || se.SocketErrorCode == SocketError.ConnectionAborted))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The relay's certificate must carry the relay's name and chain to one of the
        /// certificates RalsaTix put in the "SERelay" store (relaySE.cer, seca.der).
        /// </summary>
        public static bool ValidateServerCertificate(X509Certificate certificate, int[] certificateErrors)
        {
            if (certificate == null)
                return false;
            // A name mismatch rejects the certificate before any chain is built.
            if (certificateErrors != null && Array.IndexOf(certificateErrors, CERT_E_CN_NO_MATCH) >= 0)
                return false;

            X509Store store = new X509Store("SERelay", StoreLocation.CurrentUser);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                X509Chain chain = new X509Chain();
                // No revocation check is made, and an unknown root is let through, so a chain that
                // ends at a private root still builds.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
                chain.ChainPolicy.ExtraStore.AddRange(store.Certificates);
                if (!chain.Build(new X509Certificate2(certificate)))
                    return false;

                // Building the chain alone is not enough: some element (leaf, intermediate or
                // root) must match a certificate in the store by thumbprint.
                foreach (X509ChainElement e in chain.ChainElements)
                    foreach (X509Certificate2 known in store.Certificates)
                        if (known.Thumbprint == e.Certificate.Thumbprint)
                            return true;
                return false;
            }
            finally
            {
                // Closes the store on every return and on any exception.
                store.Close();
            }
        }
    }
}
