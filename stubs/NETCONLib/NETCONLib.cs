// Stand-in for Windows' connection-sharing COM library (hnetcfg.dll), which no registry serves and
// which has no COM host here. It holds only what the program calls: this machine's network
// interfaces stand for the connections, and each remembers its own sharing state in memory; no
// sharing is really set up.
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace NETCONLib
{
    public enum tagNETCON_STATUS
    {
        NCS_DISCONNECTED,
        NCS_CONNECTED,
        NCS_MEDIA_DISCONNECTED
    }

    public enum tagNETCON_MEDIATYPE
    {
        NCM_DIRECT,
        NCM_ISDN,
        NCM_LAN,
        NCM_PHONE,
        NCM_TUNNEL,
        NCM_PPPOE,
        NCM_BRIDGE
    }

    public enum tagSHARINGCONNECTIONTYPE
    {
        ICSSHARINGTYPE_PUBLIC,
        ICSSHARINGTYPE_PRIVATE
    }

    public interface INetConnection
    {
        void Connect();
    }

    public interface INetConnectionProps
    {
        string Name { get; }
        string DeviceName { get; }
        tagNETCON_STATUS Status { get; }
        tagNETCON_MEDIATYPE MediaType { get; }
    }

    public interface INetSharingConfiguration
    {
        bool SharingEnabled { get; }
        tagSHARINGCONNECTIONTYPE SharingConnectionType { get; }
        void EnableSharing(tagSHARINGCONNECTIONTYPE type);
        void DisableSharing();
    }

    public interface INetSharingManager
    {
        bool SharingInstalled { get; }
        IEnumerable<INetConnection> EnumEveryConnection { get; }
        INetConnectionProps get_NetConnectionProps(INetConnection connection);
        INetSharingConfiguration get_INetSharingConfigurationForINetConnection(INetConnection connection);
    }

    /// <summary>
    /// Lists this machine's network interfaces, loopback aside, as connections. A connection keeps
    /// its state between listings, keyed by the interface's id.
    /// </summary>
    public class NetSharingManager : INetSharingManager
    {
        private readonly Dictionary<string, InterfaceConnection> connections = new Dictionary<string, InterfaceConnection>();

        /// <summary>
        /// SharingInstalled is fixed at true in this stub, while the real sharing manager reports
        /// whether connection sharing is available on the machine.
        /// </summary>
        public bool SharingInstalled
        {
            get { return true; }
        }

        public IEnumerable<INetConnection> EnumEveryConnection
        {
            get
            {
                List<INetConnection> list = new List<INetConnection>();
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    {
                        continue;
                    }
                    InterfaceConnection connection;
                    if (!connections.TryGetValue(nic.Id, out connection))
                    {
                        connection = new InterfaceConnection();
                        connections.Add(nic.Id, connection);
                    }
                    connection.Interface = nic;
                    list.Add(connection);
                }
                return list;
            }
        }

        public INetConnectionProps get_NetConnectionProps(INetConnection connection)
        {
            return (InterfaceConnection)connection;
        }

        public INetSharingConfiguration get_INetSharingConfigurationForINetConnection(INetConnection connection)
        {
            return (InterfaceConnection)connection;
        }
    }

    /// <summary>
    /// One interface as a connection, its properties and its sharing configuration together.
    /// </summary>
    internal sealed class InterfaceConnection : INetConnection, INetConnectionProps, INetSharingConfiguration
    {
        private bool connected;

        public NetworkInterface Interface { get; set; }

        public string Name
        {
            get { return Interface.Name; }
        }

        public string DeviceName
        {
            get { return Interface.Description; }
        }

        // A Down interface has no link, as a stopped hosted network; any other state but Up counts
        // as switched off.
        public tagNETCON_STATUS Status
        {
            get
            {
                if (connected || Interface.OperationalStatus == OperationalStatus.Up)
                {
                    return tagNETCON_STATUS.NCS_CONNECTED;
                }
                return Interface.OperationalStatus == OperationalStatus.Down
                    ? tagNETCON_STATUS.NCS_MEDIA_DISCONNECTED
                    : tagNETCON_STATUS.NCS_DISCONNECTED;
            }
        }

        public tagNETCON_MEDIATYPE MediaType
        {
            get
            {
                switch (Interface.NetworkInterfaceType)
                {
                    case NetworkInterfaceType.Ppp:
                        return tagNETCON_MEDIATYPE.NCM_PPPOE;
                    case NetworkInterfaceType.Tunnel:
                        return tagNETCON_MEDIATYPE.NCM_TUNNEL;
                    case NetworkInterfaceType.Isdn:
                    case NetworkInterfaceType.BasicIsdn:
                    case NetworkInterfaceType.PrimaryIsdn:
                        return tagNETCON_MEDIATYPE.NCM_ISDN;
                    case NetworkInterfaceType.GenericModem:
                        return tagNETCON_MEDIATYPE.NCM_PHONE;
                    default:
                        return tagNETCON_MEDIATYPE.NCM_LAN;
                }
            }
        }

        public bool SharingEnabled { get; private set; }

        public tagSHARINGCONNECTIONTYPE SharingConnectionType { get; private set; }

        /// <summary>
        /// Connect only sets a flag that makes Status report NCS_CONNECTED from then on, even for
        /// an interface that is down; the real connection's Connect actually tries to bring the
        /// connection up.
        /// </summary>
        public void Connect()
        {
            connected = true;
        }

        public void EnableSharing(tagSHARINGCONNECTIONTYPE type)
        {
            SharingEnabled = true;
            SharingConnectionType = type;
        }

        public void DisableSharing()
        {
            SharingEnabled = false;
        }
    }
}
