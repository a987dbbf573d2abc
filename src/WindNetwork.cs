/*
 * Wraps Unity's low-level NetworkTransport in a static facade. The static constructor initializes
 * the transport, builds one connection config with three channels and a 1000-connection topology,
 * and creates a hidden, persistent GameObject carrying this component. Every host/connection pair
 * is packed into one long id. Callers write outgoing bytes into the shared SendDatagram and then
 * call a Send method. Update drains all pending transport events each frame and raises the
 * matching event with both shared datagrams, so handlers must read and reply inside the callback.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Types;
using System.IO;

namespace NorroRix.Network
{
    public class WindNetwork : MonoBehaviour
    {
        private static HostTopology topology;
        /// <summary>
        /// The setter builds a new topology from the same default config, so it only affects hosts
        /// added after the change.
        /// </summary>
        public static int MaxConnections
        {
            get => topology.MaxDefaultConnections;
            set => topology = new HostTopology(topology.DefaultConfig, value);
        }
        public static Datagram ReceiveDatagram { get; private set; }
        public static Datagram SendDatagram { get; private set; }
        /// <summary>
        /// Each channel id stays -1 until the static constructor registers the channels.
        /// </summary>
        public static int ReliableChannel { get; private set; } = -1;
        public static int ReliableFragmentedChannel { get; private set; } = -1;
        public static int UnreliableFragmentedChannel { get; private set; } = -1;

        static WindNetwork()
        {
            // Makes number formatting and parsing on the current thread independent of the
            // machine's locale.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            
            GlobalConfig globalConfig = new GlobalConfig();
            ReceiveDatagram = new Datagram(45000);
            SendDatagram = new Datagram(45000);
            NetworkTransport.Init(globalConfig);

            ConnectionConfig config = new ConnectionConfig();
            // Messages on the fragmented channels are split into pieces of at most 900 bytes.
            config.FragmentSize = 900;
            ReliableChannel = config.AddChannel(QosType.ReliableSequenced);
            ReliableFragmentedChannel = config.AddChannel(QosType.ReliableFragmentedSequenced);
            UnreliableFragmentedChannel = config.AddChannel(QosType.UnreliableFragmented);
            // Both receive buffer limits match the 45000-byte datagrams created above.
            config.WebSocketReceiveBufferMaxSize = 45000;
            config.UdpSocketReceiveBufferMaxSize = 45000;
            // SSL paths are set only when all three files exist in the working directory; if any
            // one is missing, none of the paths are set.
            if (File.Exists("certificate.crt") && File.Exists("ca_bundle.crt") && File.Exists("private.key"))
            {
                config.SSLCertFilePath = "certificate.crt";
                config.SSLCAFilePath = "ca_bundle.crt";
                config.SSLPrivateKeyFilePath = "private.key";
            }
            topology = new HostTopology(config, 1000);
            // The object is hidden and survives scene loads, so Update keeps polling the transport
            // for the whole session.
            GameObject network = new GameObject("Network");
            network.hideFlags = HideFlags.HideInHierarchy;
            network.AddComponent<WindNetwork>();
            DontDestroyOnLoad(network);
        }

        public delegate void Event(long id, int receiveLength, Datagram receiveDatagram, Datagram sendDatagram);
        public static event Event onDatagramReceived;
        public static event Event onConnected;
        public static event Event onDisconnected;
        public static bool UseSSL = true;

        public static void HostServer(string ip)
        {
            string[] splits = ip.Split(':');
            string url = splits[0];
            int.TryParse(splits[1], out int port);

            NetworkTransport.AddHost(topology, port, url);
            NetworkTransport.AddWebsocketHost(topology, port+1, url);
        }
        public static void HostServer(string ip, out int host, out int webhost)
        {
            string[] splits = ip.Split(':');
            string url = splits[0];
            int.TryParse(splits[1], out int port);

            host = NetworkTransport.AddHost(topology, port, url);
            webhost = NetworkTransport.AddWebsocketHost(topology, port + 1, url);
        }
        /// <summary>
        /// Removing the host drops every connection that shares the high half of this id.
        /// </summary>
        public static void CloseHost(long id)
        {
            NetworkTransport.RemoveHost(HostFromID(id));
        }
        public static void Disconnect(long id)
        {
            NetworkTransport.Disconnect(HostFromID(id), ConnectionFromID(id), out byte error);
        }
        public static string GetIPAddress(long id)
        {
            NetworkTransport.GetConnectionInfo(HostFromID(id), ConnectionFromID(id), out string address, out int port, out NetworkID network, out NodeID node, out byte error);
            return address;
        }
        /// <summary>
        /// Each outgoing connection gets its own new host on port 0, which lets the transport
        /// choose the local port. On a connect error, that host is removed and -1 is returned.
        /// </summary>
        public static long ConnectTo(string ip)
        {
            string[] splits = ip.Split(':');
            string url = splits[0];
            int.TryParse(splits[1], out int port);
            int host = NetworkTransport.AddHost(topology, 0);
            int connection = NetworkTransport.Connect(host, url, port, 0, out byte error);
            if (error != 0)
            {
                Debug.LogError($"NetworkTransport.Error:{error}");
                NetworkTransport.RemoveHost(host);
                return -1;
            }
            return HostConnectionToID(host, connection);
        }
        public static int HostFromID(long id)
        {
            return (int)(id >> 32);
        }
        public static int ConnectionFromID(long id)
        {
            return (int)id;
        }
        /// <summary>
        /// The host goes in the high 32 bits and the connection in the low 32 bits. For host 2 and
        /// connection 5, the id is 8589934597. HostFromID shifts it back to 2, and ConnectionFromID
        /// truncates it to 5. The connection must be non-negative, or its sign bits would overwrite
        /// the host half.
        /// </summary>
        public static long HostConnectionToID(long host, long connection)
        {
            return host << 32 | connection;
        }

        public static void SendReliable(long id)
        {
            // Sends the first SendDatagram.index bytes of the shared send buffer. Errors are only
            // logged, never thrown.
            NetworkTransport.Send(HostFromID(id), ConnectionFromID(id), ReliableChannel, SendDatagram, SendDatagram.index, out byte error);
            if(error != 0)
            {
                Debug.Log(error);
            }
        }
        public static void SendReliableFragmented(long id)
        {
            NetworkTransport.Send(HostFromID(id), ConnectionFromID(id), ReliableFragmentedChannel, SendDatagram, SendDatagram.index, out byte error);
            if(error != 0)
            {
                Debug.Log(error);
            }
        }
        public static void SendUnreliableFragmented(long id)
        {
            NetworkTransport.Send(HostFromID(id), ConnectionFromID(id), UnreliableFragmentedChannel, SendDatagram, SendDatagram.index, out byte error);
            if(error != 0)
            {
                Debug.Log(error);
            }
        }

        private void Update()
        {
            NetworkEventType eventType;

            do
            {
                // The loop keeps receiving until the transport reports Nothing, which empties the
                // whole queue in one frame.
                eventType = NetworkTransport.Receive(out int host, out int connection, out _, ReceiveDatagram, ReceiveDatagram.data.Length, out int receiveLength, out _);
                long id = HostConnectionToID(host, connection);
                // Reset runs on both datagrams for every polled event before dispatch, so anything
                // written to SendDatagram is not carried into the next event.
                ReceiveDatagram.Reset();
                SendDatagram.Reset();
                switch (eventType)
                {
                    case NetworkEventType.DataEvent:
                        {
                            // Data messages whose first byte is 'u' are dropped without raising
                            // onDatagramReceived.
                            if (!ReceiveDatagram.data[0].Equals((byte)'u'))
                            {
                                onDatagramReceived?.Invoke(id, receiveLength, ReceiveDatagram, SendDatagram);
                            }
                            break;
                        }
                    case NetworkEventType.ConnectEvent:
                        {
                            onConnected?.Invoke(id, receiveLength, ReceiveDatagram, SendDatagram);
                            break;
                        }
                    case NetworkEventType.DisconnectEvent:
                        {
                            onDisconnected?.Invoke(id, receiveLength, ReceiveDatagram, SendDatagram);
                            break;
                        }
                }
            } while(eventType != NetworkEventType.Nothing);
        }
    }
}
