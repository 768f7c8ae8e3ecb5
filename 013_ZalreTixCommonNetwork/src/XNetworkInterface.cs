/*
 * Holds a serializable copy of a system network interface's id, name and operational status. Id
 * and name are fixed once the object is built, while Status can be reassigned later.
 */
using SC = System.Net.NetworkInformation;

namespace ZalreTix.Common.Network
{
    [System.Serializable]
    public class XNetworkInterface
    {
        private readonly string id;
        private readonly string name;
        private SC.OperationalStatus status;

        public XNetworkInterface(string id, string name, SC.OperationalStatus status)
        {
            this.id = id;
            this.name = name;
            this.status = status;
        }

        public string Id
        {
            get { return id; }
        }

        public string Name
        {
            get { return name; }
        }

        public SC.OperationalStatus Status
        {
            get { return status; }
            set { status = value; }
        }

        public static XNetworkInterface CreateFromNetworkInterface(SC.NetworkInterface ni)
        {
            // The three values are read once at this point. Later changes to the live interface
            // appear here only if Status is set again.
            return new XNetworkInterface(ni.Id, ni.Name, ni.OperationalStatus);
        }
    }
}
