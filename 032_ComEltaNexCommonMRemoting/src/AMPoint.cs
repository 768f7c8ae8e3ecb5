/*
 * Identifies a remoting channel with the fixed name "mrem" and priority 1. It reduces a multicast
 * group URL to its object URI by handing the parsing to MGroup.
 */
using System;
using System.Runtime.Remoting.Channels;
using SE = Com.EltaNex.Common;

namespace Com.EltaNex.Common.MRemoting
{
	public class AMPoint : IChannel
	{
		public const string DEFAULT_CHANNELNAME = "mrem";
		public const int DEFAULT_CHANNELPRIORITY = 1;

        private string m_channel_name;
		private int m_channel_priority;

		public AMPoint()
        {
            m_channel_name = DEFAULT_CHANNELNAME;
            m_channel_priority = DEFAULT_CHANNELPRIORITY;
		}

		#region IChannel Member

		string IChannel.ChannelName
		{
			get { return m_channel_name; }
		}

		int IChannel.ChannelPriority
		{
			get { return m_channel_priority; }
		}

		string IChannel.Parse(string url, out string objectURI)
		{
			if (!SE.ToolBox.StringUtilities.IsValid(url)) throw new ArgumentNullException("url", SE.Localization.LocalizedString.Get("invalid_url"));
			objectURI = string.Empty;
			MGroup g = MGroup.Parse(url);
			return (objectURI = g.Uri);
		}

		#endregion
	}
}
