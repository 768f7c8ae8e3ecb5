/*
 * Holds a read-only relay endpoint (address, port, name), built directly or by parsing an
 * "ip:port" string, and prints it as "name@ip:port".
 */
using System;
using System.Net;

namespace Com.EltaNex.Common.Global
{
    public class RelayServer
    {
        private readonly IPAddress _ip;
        private readonly int _port;
        private readonly string _name;

        public RelayServer(IPAddress ip, int port, string name)
        {
            _ip = ip;
            _port = port;
            _name = name;
        }

        /// <summary>
        /// ip:port
        /// </summary>
        public static RelayServer FromString(string ipLoc, string name)
        {
            string[] splitted = ipLoc.Split(':');
            if (splitted == null || splitted.Length == 0)
                return null;

            IPAddress ipAddress;
            int port=4454;

            // Text before the first ":" must parse as an address, otherwise the caller gets null.
            if (!IPAddress.TryParse(splitted[0], out ipAddress)) return null;
            if (splitted.Length > 1) int.TryParse(splitted[1], out port);
            return new RelayServer(ipAddress, port, name);
        }

        public IPAddress IP
        {
            get
            {
                return _ip;
            }
        }

        public int Port
        {
            get
            {
                return _port;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// 返回用于代理服务器配置界面的文本表达
        /// </summary>
        public override string ToString()
        {
            return _name + "@" + _ip + ":" + _port;
        }
    }
}
