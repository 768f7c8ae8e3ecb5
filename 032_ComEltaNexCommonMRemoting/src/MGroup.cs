using System;
using System.IO;
using System.Net;
using SE = Com.EltaNex.Common;

namespace Com.EltaNex.Common.MRemoting
{
	[Serializable]
	public class MGroup
	{
		private readonly IPAddress m_mip;
		private IPAddress m_iip;
		private readonly int m_port;
        private readonly string m_channel_name;
        private string m_uri;

        #region Assert member

        public void AssertState()
        {
        }
        #endregion

        #region Static attribute

        private static readonly char[] sep = new char[] { '/' };
        private static readonly char[] sep2 = new char[] { ':' };

        #endregion

		private MGroup() { }

        /// <summary>
        /// The channel name must be valid and both addresses non-null. Loopback is refused only for
        /// the group IP, not for the interface IP. Port and URI are not checked.
        /// </summary>
        public MGroup(string cn, IPAddress mip, int p, IPAddress iip, string u)
        {
            if (!SE.ToolBox.StringUtilities.IsValid(cn)) throw new ArgumentNullException("cn", SE.Localization.LocalizedString.Get("invalid_channel_name"));
            if (mip == null) throw new ArgumentNullException("mip", SE.Localization.LocalizedString.Get("invalid_mip"));
			if (IPAddress.IsLoopback(mip)) throw new ArgumentException(SE.Localization.LocalizedString.Get("unexpected_loopback_multicast_group"), "mip");
			if (iip == null) throw new ArgumentNullException("iip", SE.Localization.LocalizedString.Get("invalid_iip"));
			m_channel_name = cn;
			m_mip = mip;
			m_port = p;
			m_iip = iip;
			m_uri = u;
		}

		public IPAddress MulticastGroupIP { get { return m_mip; } }

		public IPAddress InterfaceIP
		{
			get { return m_iip; }
			set { m_iip = value; }
		}

		public int MulticastPort { get { return m_port; } }

		public string ChannelName { get { return m_channel_name; } }

		public string Uri
		{
			get { return m_uri; }
			set { m_uri = value; }
		}

		public string Url
		{
			get { return m_channel_name + "://" + m_mip.ToString() + ":" + m_port + m_uri; }
		}

		public string GetUrl(string uri)
		{
			return m_channel_name + "://" + m_mip.ToString() + ":" + m_port + "/" + uri;
		}

		public static MGroup Parse(string u)
		{
			SE.ToolBox.Assert.String(u, "u");
			string[] v = u.Split(sep);
			SE.ToolBox.Assert.True(v.Length == 4);
			string channel_name = v[0].Replace(":", "");
			string uri;

            string s = v[2];
            uri = v[3];

			v = s.Split(sep2);
			SE.ToolBox.Assert.True(v.Length == 2);

			IPAddress ip = IPAddress.Parse(v[0]);
			int port = Int32.Parse(v[1]);

			MGroup g;
			SE.ToolBox.Assert.Create(g = new MGroup(channel_name, ip, port, IPAddress.Loopback, uri));

			return g;
		}

		public void Dump(TextWriter t, IFormatProvider fp)
		{
			t.WriteLine("channel name         :" + this.m_channel_name);
			t.WriteLine("Multicast group IP   :" + this.m_mip);
			t.WriteLine("Multicast group port :" + this.m_port);
			t.WriteLine("Interface IP         :" + this.m_iip);
			t.WriteLine("Uri                  :" + this.m_uri);
		}

	}
}
