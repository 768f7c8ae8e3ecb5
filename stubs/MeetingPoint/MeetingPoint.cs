// Stand-in for the product's meeting point (not in the tree): an HTTP server that takes the POST
// bodies of 038 RalsaTix.AskToMeetingPoint (form-encoded: cmd=register&pid=..&ip=..&port=..,
// cmd=lookup&pid=.., cmd=relays) and answers in bencoding: d6:status2:oke, a peer dictionary
// (pid, ip, port), the relay list it was started with, or d5:error..e.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace MeetingPoint
{
    public class Server
    {
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, string[]> peers = new Dictionary<string, string[]>();
        readonly List<string[]> relays = new List<string[]>();

        public Server(int port, params string[] relayEndpoints)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            foreach (string r in relayEndpoints)
                relays.Add(r.Split(':'));
        }

        public void Start()
        {
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext c;
                try { c = listener.GetContext(); }
                catch { return; }
                string body;
                using (StreamReader r = new StreamReader(c.Request.InputStream, Encoding.UTF8))
                    body = r.ReadToEnd();
                byte[] answer = Encoding.UTF8.GetBytes(Answer(HttpUtility.ParseQueryString(body)));
                c.Response.ContentType = "text/plain";
                c.Response.OutputStream.Write(answer, 0, answer.Length);
                c.Response.Close();
            }
        }

        string Answer(NameValueCollection q)
        {
            string pid = q["pid"];
            switch (q["cmd"])
            {
                case "register":
                    if (string.IsNullOrEmpty(pid) || string.IsNullOrEmpty(q["ip"]) || string.IsNullOrEmpty(q["port"]))
                        return Error("missing_argument");
                    lock (peers) peers[pid] = new string[] { q["ip"], q["port"] };
                    return "d6:status2:oke";
                case "lookup":
                    string[] p;
                    lock (peers)
                        if (pid == null || !peers.TryGetValue(pid, out p))
                            return Error("unknown_peer");
                    return "d2:ip" + Str(p[0]) + "3:pid" + Str(pid) + "4:porti" + int.Parse(p[1]) + "ee";
                case "relays":
                    StringBuilder sb = new StringBuilder("d6:relaysl");
                    foreach (string[] r in relays)
                        sb.Append("d2:ip").Append(Str(r[0])).Append("4:porti").Append(int.Parse(r[1])).Append("ee");
                    return sb.Append("ee").ToString();
                default:
                    return Error("unknown_command");
            }
        }

        static string Str(string s) { return Encoding.UTF8.GetByteCount(s) + ":" + s; }
        static string Error(string e) { return "d5:error" + Str(e) + "e"; }

        /// <summary>MeetingPoint.exe [port] [relayip:port ...], on 127.0.0.1; Enter stops it.</summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string[] relayList = new string[Math.Max(0, args.Length - 1)];
            Array.Copy(args, Math.Min(1, args.Length), relayList, 0, relayList.Length);
            Server s = new Server(port, relayList);
            s.Start();
            Console.WriteLine("meeting point on http://127.0.0.1:{0}/track/MP3.php", port);
            Console.ReadLine();
            s.Stop();
        }
    }
}
