// Stand-in for the product's relay server (not in the tree): a TLS server that forwards the frames
// of 038 RalsaTix between the peers connected to it. Frame = length (4), destination id (16),
// type (4), sender id (16), then `length` bytes. A peer opens with its id (16) and a
// CONNECTION_READY frame addressed to itself; the server answers with the same. A frame whose
// destination is not connected goes back to its sender; when a peer leaves, the others get a
// DISCONNECT_ME frame from it. Test certificate: relay.pfx (CN relay.relayservice.example,
// signed by the test CA whose certificate 038 embeds as seca.der).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace RelayService
{
    public class Relay
    {
        public const int CONNECTION_READY = 1, DATA = 2, ONLINE = 3, KEEP_ALIVE = 4, DISCONNECT_ME = 5;
        const int HEAD = 40, MAX_LENGTH = 256 * 1024;

        readonly TcpListener listener;
        readonly X509Certificate2 cert;
        readonly Dictionary<Guid, Stream> peers = new Dictionary<Guid, Stream>();
        volatile bool running;

        public Relay(IPAddress address, int port, X509Certificate2 certificate)
        {
            cert = certificate;
            listener = new TcpListener(address, port);
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Start()
        {
            listener.Start();
            running = true;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            running = false;
            listener.Stop();
            lock (peers)
            {
                foreach (Stream s in peers.Values) s.Dispose();
                peers.Clear();
            }
        }

        void Accept()
        {
            while (running)
            {
                TcpClient c;
                try { c = listener.AcceptTcpClient(); }
                catch { return; }
                new Thread(() => Serve(c)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            Guid id = Guid.Empty;
            var ssl = new SslStream(client.GetStream(), false);
            try
            {
                ssl.AuthenticateAsServer(cert, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
                id = new Guid(ReadExactly(ssl, 16));
                byte[] head = ReadExactly(ssl, HEAD);
                byte[] token = ReadExactly(ssl, Length(head));
                if (Type(head) != CONNECTION_READY || Dest(head) != id || From(head) != id)
                    throw new IOException("bad opening frame");
                lock (peers)
                {
                    Stream old;
                    if (peers.TryGetValue(id, out old)) old.Dispose();
                    peers[id] = ssl;
                }
                Send(ssl, Frame(id, CONNECTION_READY, id, token));
                Console.WriteLine("relay: {0} connected", id);

                while (running)
                {
                    head = ReadExactly(ssl, HEAD);
                    int length = Length(head);
                    if (length < 0 || length > MAX_LENGTH) throw new IOException("frame too big");
                    byte[] payload = ReadExactly(ssl, length);
                    // the sender field is always the connection's own id
                    byte[] frame = Frame(Dest(head), Type(head), id, payload);
                    Stream to;
                    lock (peers) peers.TryGetValue(Dest(head), out to);
                    if (to == null || !Send(to, frame))
                        Send(ssl, frame);
                }
            }
            catch (Exception e)
            {
                if (running) Console.WriteLine("relay: {0} gone ({1})", id, e.Message);
            }
            finally
            {
                ssl.Dispose();
                client.Close();
                List<KeyValuePair<Guid, Stream>> others = new List<KeyValuePair<Guid, Stream>>();
                lock (peers)
                {
                    Stream mine;
                    if (id != Guid.Empty && peers.TryGetValue(id, out mine) && mine == ssl)
                    {
                        peers.Remove(id);
                        others.AddRange(peers);
                    }
                }
                foreach (var p in others)
                    Send(p.Value, Frame(p.Key, DISCONNECT_ME, id, new byte[0]));
            }
        }

        static bool Send(Stream s, byte[] frame)
        {
            try
            {
                lock (s) s.Write(frame, 0, frame.Length);
                return true;
            }
            catch { return false; }
        }

        static byte[] Frame(Guid dest, int type, Guid from, byte[] payload)
        {
            byte[] f = new byte[HEAD + payload.Length];
            Buffer.BlockCopy(BitConverter.GetBytes(payload.Length), 0, f, 0, 4);
            Buffer.BlockCopy(dest.ToByteArray(), 0, f, 4, 16);
            Buffer.BlockCopy(BitConverter.GetBytes(type), 0, f, 20, 4);
            Buffer.BlockCopy(from.ToByteArray(), 0, f, 24, 16);
            Buffer.BlockCopy(payload, 0, f, HEAD, payload.Length);
            return f;
        }

        static int Length(byte[] h) { return BitConverter.ToInt32(h, 0); }
        static int Type(byte[] h) { return BitConverter.ToInt32(h, 20); }
        static Guid Dest(byte[] h) { return Sub(h, 4); }
        static Guid From(byte[] h) { return Sub(h, 24); }
        static Guid Sub(byte[] h, int o) { byte[] b = new byte[16]; Buffer.BlockCopy(h, o, b, 0, 16); return new Guid(b); }

        static byte[] ReadExactly(Stream s, int n)
        {
            byte[] b = new byte[n];
            for (int got = 0; got < n; )
            {
                int r = s.Read(b, got, n - got);
                if (r <= 0) throw new EndOfStreamException();
                got += r;
            }
            return b;
        }

        public static X509Certificate2 DefaultCertificate()
        {
            string dir = Path.GetDirectoryName(typeof(Relay).Assembly.Location);
            return new X509Certificate2(Path.Combine(dir, "relay.pfx"), "", X509KeyStorageFlags.Exportable);
        }

        /// <summary>RelayServer.exe [port] (default 4454), on 127.0.0.1; Enter stops it.</summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 4454;
            Relay r = new Relay(IPAddress.Loopback, port, DefaultCertificate());
            r.Start();
            Console.WriteLine("relay listening on 127.0.0.1:{0}", r.Port);
            Console.ReadLine();
            r.Stop();
        }
    }
}
