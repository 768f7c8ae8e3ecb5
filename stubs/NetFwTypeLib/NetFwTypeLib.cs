// Stand-in for NetFwTypeLib, the interop types of the Windows firewall COM server (hnetcfg.dll),
// which does not exist here. Plain types with only the members the product calls; the firewall
// itself is a list held in this process: it keeps the applications it authorizes and the ports it
// opens, one profile shared by every manager object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    /// <summary>
    /// The manager answers every step of the COM chain itself: policy, profile, application list
    /// and port list all return the same object. Its lists are static, so they outlive each
    /// instance but are lost when the process ends, and nothing here reaches the system firewall.
    /// </summary>
    public enum NET_FW_SCOPE_ { NET_FW_SCOPE_ALL = 0, NET_FW_SCOPE_LOCAL_SUBNET = 1, NET_FW_SCOPE_CUSTOM = 2 }

    public enum NET_FW_IP_VERSION_ { NET_FW_IP_VERSION_V4 = 0, NET_FW_IP_VERSION_V6 = 1, NET_FW_IP_VERSION_ANY = 2 }

    public enum NET_FW_IP_PROTOCOL_ { NET_FW_IP_PROTOCOL_TCP = 6, NET_FW_IP_PROTOCOL_UDP = 17 }

    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { get; }
    }

    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { get; }
    }

    public interface INetFwProfile
    {
        bool FirewallEnabled { get; set; }
        INetFwAuthorizedApplications AuthorizedApplications { get; }
        INetFwOpenPorts GloballyOpenPorts { get; }
    }

    public interface INetFwAuthorizedApplications
    {
        void Add(INetFwAuthorizedApplication app);
        INetFwAuthorizedApplication Item(string imageFileName);
    }

    public interface INetFwOpenPorts
    {
        void Add(INetFwOpenPort port);
    }

    public interface INetFwAuthorizedApplication
    {
        string Name { get; set; }
        string ProcessImageFileName { get; set; }
        NET_FW_SCOPE_ Scope { get; set; }
        NET_FW_IP_VERSION_ IpVersion { get; set; }
        bool Enabled { get; set; }
    }

    public interface INetFwOpenPort
    {
        string Name { get; set; }
        int Port { get; set; }
        NET_FW_SCOPE_ Scope { get; set; }
        NET_FW_IP_PROTOCOL_ Protocol { get; set; }
        NET_FW_IP_VERSION_ IpVersion { get; set; }
    }

    [Guid("304CE942-6E39-40D8-943A-B913C40C9CD4")]
    public class NetFwMgr : INetFwMgr, INetFwPolicy, INetFwProfile, INetFwAuthorizedApplications, INetFwOpenPorts
    {
        private static readonly Dictionary<string, INetFwAuthorizedApplication> applications =
            new Dictionary<string, INetFwAuthorizedApplication>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<INetFwOpenPort> ports = new List<INetFwOpenPort>();
        private static bool enabled = true;

        public INetFwPolicy LocalPolicy { get { return this; } }
        public INetFwProfile CurrentProfile { get { return this; } }
        /// <summary>
        /// Setting this only changes a static flag that starts true, whereas the real profile turns
        /// the Windows firewall itself on or off.
        /// </summary>
        public bool FirewallEnabled { get { return enabled; } set { enabled = value; } }
        public INetFwAuthorizedApplications AuthorizedApplications { get { return this; } }
        public INetFwOpenPorts GloballyOpenPorts { get { return this; } }

        // as the firewall does, a second entry for the same program replaces the first
        public void Add(INetFwAuthorizedApplication app)
        {
            lock (applications) applications[app.ProcessImageFileName] = app;
        }

        // the firewall answers an unknown program with "file not found"
        public INetFwAuthorizedApplication Item(string imageFileName)
        {
            lock (applications)
            {
                if (!applications.ContainsKey(imageFileName))
                    throw new FileNotFoundException("No authorized application for this image", imageFileName);
                return applications[imageFileName];
            }
        }

        public void Add(INetFwOpenPort port)
        {
            lock (ports) ports.Add(port);
        }
    }

    [ProgId("HNetCfg.FwAuthorizedApplication")]
    public class NetFwAuthorizedApplication : INetFwAuthorizedApplication
    {
        public string Name { get; set; }
        public string ProcessImageFileName { get; set; }
        public NET_FW_SCOPE_ Scope { get; set; }
        public NET_FW_IP_VERSION_ IpVersion { get; set; }
        public bool Enabled { get; set; }
    }

    [ProgId("HNetCfg.FWOpenPort")]
    public class NetFwOpenPort : INetFwOpenPort
    {
        public string Name { get; set; }
        public int Port { get; set; }
        public NET_FW_SCOPE_ Scope { get; set; }
        public NET_FW_IP_PROTOCOL_ Protocol { get; set; }
        public NET_FW_IP_VERSION_ IpVersion { get; set; }
    }
}
