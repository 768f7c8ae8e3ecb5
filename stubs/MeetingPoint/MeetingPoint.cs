// Stand-in for the product's meeting point (not in the tree): an HTTP server that takes the POST
// bodies PeerMonitor sends through 038 RalsaTix.AskToMeetingPoint (form-encoded cmd=register,
// unregister, status, search, certify with their fields) and answers in bencoding: d6:status2:oke,
// d10:registeredi1ee, d5:peersl..ee (each match: id, name, email, description, pk, as its
// callers read a found peer) or d5:error..e.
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
        readonly Dictionary<string, Dictionary<string, string>> peers = new Dictionary<string, Dictionary<string, string>>();

        public Server(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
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
                    if (string.IsNullOrEmpty(pid))
                        return Error("missing_pid");
                    Dictionary<string, string> fields = new Dictionary<string, string>();
                    foreach (string k in q.AllKeys)
                        if (k != "cmd") fields[k] = q[k] ?? "";
                    lock (peers) peers[pid] = fields;
                    return Ok();
                case "unregister":
                    lock (peers) peers.Remove(pid ?? "");
                    return Ok();
                case "status":
                    lock (peers) return "d10:registeredi" + (pid != null && peers.ContainsKey(pid) ? 1 : 0) + "ee";
                case "certify":
                    lock (peers)
                        if (pid == null || !peers.ContainsKey(pid))
                            return Error("unknown_peer");
                    return Ok();
                case "search":
                    string pattern = (q["pattern"] ?? "").ToLowerInvariant();
                    StringBuilder sb = new StringBuilder("d5:peersl");
                    lock (peers)
                        foreach (Dictionary<string, string> p in peers.Values)
                        {
                            string name, email;
                            p.TryGetValue("name", out name);
                            p.TryGetValue("email", out email);
                            if (pattern.Length == 0 || (name ?? "").ToLowerInvariant().Contains(pattern) || (email ?? "").ToLowerInvariant().Contains(pattern))
                            {
                                SortedDictionary<string, string> found = new SortedDictionary<string, string>(StringComparer.Ordinal);
                                found["id"] = p["pid"];
                                foreach (string k in new[] { "name", "email", "description" })
                                    found[k] = p.ContainsKey(k) ? p[k] : "";
                                found["pk"] = p.ContainsKey("key") ? p["key"] : "";
                                sb.Append('d');
                                foreach (KeyValuePair<string, string> f in found)
                                    sb.Append(Str(f.Key)).Append(Str(f.Value));
                                sb.Append('e');
                            }
                        }
                    return sb.Append("ee").ToString();
                default:
                    return Error("unknown_command");
            }
        }

        static string Ok() { return "d6:status2:oke"; }
        static string Str(string s) { return Encoding.UTF8.GetByteCount(s) + ":" + s; }
        static string Error(string e) { return "d5:error" + Str(e) + "e"; }

        /// <summary>MeetingPoint.exe [port], on 127.0.0.1; Enter stops it.</summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            Server s = new Server(port);
            s.Start();
            Console.WriteLine("meeting point on http://127.0.0.1:{0}/track/MP3.php", port);
            Console.ReadLine();
            s.Stop();
        }
    }
}
