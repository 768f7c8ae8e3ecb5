/*
 * Static setup for multicast remoting. Init stores the network channel, builds the group from its
 * MCip and MCport values and registers a MulticastChannel. RegisterStub depends on that stored
 * group and ServerStart on the stored channel. RegisterSkeleton and RegisterStub map types to
 * URIs, and Close unregisters the channel.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;

namespace Com.EltaNex.Common.MRemoting
{
	public sealed class MRemotingManagement
	{
        private static Network.NetworkChannel _Channel;
        private static MGroup _Group;

        private MRemotingManagement()
        {
        }

        public static void Close()
        {
            // Every registered MulticastChannel is removed. Only _Group is cleared; _Channel is
            // kept.
            IChannel[] m_rg_chs = ChannelServices.RegisteredChannels;
			foreach (IChannel ch in m_rg_chs)
			{
                if (ch is MulticastChannel)
                {
                    ChannelServices.UnregisterChannel(ch);
                }
            }
            _Group = null;
        }

        public static void Init(MessageProcessor.IMessageProcessorInteract interact, Network.NetworkChannel NetChannel)
        {
            _Channel = NetChannel;
            string groupURI = @"mrem://" + _Channel.GetValue("MCip") + ":" +
                _Channel.GetValue("MCport") + "/";

            _Group = MGroup.Parse(groupURI);
            MulticastChannel mChannel = new MulticastChannel(interact, _Channel);
            ChannelServices.RegisterChannel(mChannel, false);
        }

        public static void RegisterSkeleton(string s, Type t, WellKnownObjectMode m)
        {
            ToolBox.Assert.String(s, "s");
            ToolBox.Assert.Argument(t, "t");
            RemotingConfiguration.RegisterWellKnownServiceType(t, s, m);
        }

        public static void RegisterStub(string s, Type t)
        {
            ToolBox.Assert.String(s, "s");
            ToolBox.Assert.Argument(t, "t");
            RemotingConfiguration.RegisterWellKnownClientType(new WellKnownClientTypeEntry(t, _Group.GetUrl(s)));
        }

        public static void ServerStart()
        {
            // The processor is assigned before Start is called.
            _Channel.MessageProcessor = (Network.IMessageProcessor)MessageProcessor.MessageProcessorServiceSingleton.Get();
            _Channel.Start();
        }

        public static Network.NetworkChannel Channel
        {
            get { return _Channel; }
            set { _Channel = value; }
        }
    }
}
