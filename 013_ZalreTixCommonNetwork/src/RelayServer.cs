/*
 * Describes one relay endpoint: an address, port and name fixed at construction, plus state,
 * message and next-time fields that callers set freely. FromString builds an instance from
 * "address:port" text. Location and ToString turn the endpoint back into text.
 */
using System;
using System.Net;
using Com.EltaNex.Common.Global;

namespace ZalreTix.Common.Network
{
    [Serializable]
    public class RelayServer
    {
        private readonly IPAddress _ip;
        private readonly int _port;
        private readonly string _name;

        private RelayState _state;
        private string _msg;
        private int _nextTime;

        public RelayServer(IPAddress ip, int port, string name)
        {
            _ip = ip;
            _port = port;
            _name = name;
        }

        /// <summary>
        /// The address is IPAddress.None and the name stays null, so Location reports "-".
        /// </summary>
        public RelayServer()
        {
            _ip = IPAddress.None;
            _port = 0;
        }

        public static RelayServer FromString(string ipLoc, string name)
        {
            var ipArr = ipLoc.Split(':');
            IPAddress ip;
            var port = 4454;

            // Returns null when the text before the first colon is not a valid address, for
            // example "relay:80".
            if (ipArr.Length == 0 || !IPAddress.TryParse(ipArr[0], out ip)) return null;
            if (ipArr.Length > 1) int.TryParse(ipArr[1], out port);

            return new RelayServer(ip, port, name);
        }

        public IPAddress IP
        {
            get { return _ip; }
        }

        public int Port
        {
            get { return _port; }
        }

        public string Name
        {
            get { return _name; }
        }

        public RelayState State
        {
            get { return _state; }
            set { _state = value; }
        }

        public string Location
        {
            get { return _ip != IPAddress.None ? _ip + ":" + _port : "-"; }
        }

        public int NextTime
        {
            get { return _nextTime; }
            set { _nextTime = value; }
        }

        public string Message
        {
            get { return _msg; }
            set { _msg = value; }
        }
        
        public override string ToString()
        {
            return _name + "@" + _ip + ":" + _port;
        }

    }
}
