/*
 * Wraps a UDP socket and limits its sending to a byte rate, by sleeping after each send for
 * whatever part of that send's expected time at the rate has not already passed. The rate is
 * either given directly or worked out from the speed of the local interface whose MAC address
 * string matches the one supplied, scaled by a level from 0 to 100. Send waits only when
 * RateControlEnabled is set, while SendTo waits on every call.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using Com.EltaNex.Common.ToolBox;

namespace Network
{
    /// <summary>
    /// UDP发送速率限制器
    /// </summary>
    class UDPSocketLimiter
    {
        Socket socket;

        /// <summary>
        /// 发送速率，单位字节/秒
        /// </summary>
        long rate;
        /// <summary>
        /// 发送速率，单位字节/秒
        /// </summary>
        public long Rate {
            get {
                return this.rate;
            }
            set {
                Assert.IsValid(value);
                this.rate = value;
            }
        }

        /// <summary>
        /// 速率控制开关
        /// </summary>
        bool rateControlEnabled = false;
        /// <summary>
        /// 速率控制开关
        /// </summary>
        public bool RateControlEnabled {
            get {
                return this.rateControlEnabled;
            }
            set {
                this.rateControlEnabled = value;
            }
        }

        string macAddress;

        /// <summary>
        /// 设别mac地址（该mac地址可知设备的发送能力，通过操作系统传入
        /// </summary>
        /// <param name="socket">socket</param>
        /// <param name="macAddress">该mac地址可知设备的发送能力，通过操作系统传入</param>
        /// <param name="level">发送速度水平（0-100）</param>
        public UDPSocketLimiter(Socket socket, string macAddress, double level)
        {
            this.socket = socket;
            this.macAddress = macAddress;

            // The interface table is read once, when the limiter is created; if no interface
            // matches, rate keeps its default of zero.
            IPHelperAPI._MIB_IFTABLE ifTable = new IPHelperAPI._MIB_IFTABLE();
            IPHelperAPI.GetIfTable(ref ifTable);

            for (int i = 0; i < ifTable.rows.Length; i++)
            {
                if (ifTable.rows[i].dwPhysAddrLen == 0) continue;  //跳过空的MAC地址
                byte[] mac = new byte[ifTable.rows[i].dwPhysAddrLen];
                System.Array.Copy(ifTable.rows[i].bPhysAddr, 0, mac, 0, mac.Length);
                string mac_adr = IPHelperAPI.ConvertMACAddressBytesToString(mac);

                // This is an exact string comparison, so the argument must be in the same format
                // that ConvertMACAddressBytesToString produces.
                if (mac_adr == macAddress)
                {
                    // Dividing by 800 takes level as a percentage (divide by 100) and turns bits
                    // into bytes (divide by 8). A speed of 100,000,000 at level 50 gives
                    // 100,000,000 × 50 / 800 = 6,250,000 bytes per second.
                    rate = (long)(ifTable.rows[i].dwSpeed * level / 800.0);
                    return;
                }
            }
        }

        /// <summary>
        /// 发送能力以字节数表达
        /// </summary>
        /// <param name="socket">socket</param>
        /// <param name="rate">发送能力以字节数表达</param>
        public UDPSocketLimiter(Socket socket, long rate)
        {
            if (socket == null)
                throw new ArgumentNullException("socket");
            if (socket.SocketType != SocketType.Dgram)
                throw new ArgumentException("The socket type must be UDP", "socket");

            this.socket = socket;
            this.rate = rate;
        }

        public int Send(byte[] buffer)
        {
            // The time is taken before the send, so the time the send itself takes counts toward
            // the delay.
            DateTime bt = DateTime.Now;
            int size = socket.Send(buffer);
            if (RateControlEnabled) Wait(size, bt);
            return size;
        }

        private void Wait(int n, DateTime startTime)
        {
            TimeSpan elapsed = DateTime.Now.Subtract(startTime);
            long elapsedMs = elapsed.Ticks / TimeSpan.TicksPerMillisecond;
            // The delay is how long n bytes should take at the rate, rounded up to whole
            // milliseconds. For 1,500 bytes at 150,000 bytes per second it is 10 ms; if the send
            // took 3 ms, the thread sleeps 7 ms, and if the send took 10 ms or more, it does not
            // sleep.
            int delay = (int)Math.Ceiling(n * 1000.0 / this.rate);
            if ( delay > elapsedMs )
                delay -= (int)elapsedMs;
            else
                delay = 0;
            if ( delay > 0 ) {
                Thread.Sleep(delay);
            }
        }

        public int SendTo(byte[] buffer, System.Net.EndPoint remotePoint)
        {
            DateTime bt = DateTime.Now;
            int size = socket.SendTo(buffer, remotePoint);
            Wait(size, bt);
            return size;
        }
    }
}
