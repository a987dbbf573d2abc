// A stand-in for the Unity engine's transport layer, which does not run here: only what the
// library, its example and its tests call. It moves the bytes for real, over UDP sockets, in the
// caller's thread: every channel and the WebSocket host send one plain UDP packet a message, with
// no retransmission, no fragmenting, no SSL and no WebSocket protocol.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
    public class GlobalConfig
    {
    }

    public enum QosType
    {
        ReliableSequenced,
        ReliableFragmentedSequenced,
        UnreliableFragmented
    }

    public enum NetworkEventType
    {
        DataEvent,
        ConnectEvent,
        DisconnectEvent,
        Nothing
    }

    public class ConnectionConfig
    {
        private byte channels;
        public ushort FragmentSize;
        public ushort WebSocketReceiveBufferMaxSize;
        public ushort UdpSocketReceiveBufferMaxSize;
        public string SSLCertFilePath;
        public string SSLCAFilePath;
        public string SSLPrivateKeyFilePath;

        /// <summary>
        /// The QoS type is ignored, so a channel is only a number counting up from 0. In Unity a
        /// channel keeps its QoS type and delivers by it.
        /// </summary>
        public byte AddChannel(QosType value)
        {
            return channels++;
        }
    }

    public class HostTopology
    {
        public ConnectionConfig DefaultConfig { get; }
        public int MaxDefaultConnections { get; }

        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
        {
            DefaultConfig = defaultConfig;
            MaxDefaultConnections = maxDefaultConnections;
        }
    }

    public static class NetworkTransport
    {
        // The first byte of every packet tells what it is; a data packet goes on with its channel
        // and its payload.
        private const byte ConnectRequest = 0, ConnectAccept = 1, ConnectRefuse = 2, Data = 3, Disconnection = 4;
        // Errors, as the engine numbers them.
        private const byte WrongHost = 1, WrongConnection = 2, DNSFailure = 11;
        // A connect request that no host answers within this time ends in a DisconnectEvent.
        private const long ConnectTimeoutMilliseconds = 3000;

        private class Connection
        {
            public IPEndPoint peer;
            public bool connected;
            public long deadline;
        }

        private class Host
        {
            public Socket socket;
            public HostTopology topology;
            public Dictionary<int, Connection> connections = new Dictionary<int, Connection>();
            public int nextConnection = 1;
        }

        private static readonly Dictionary<int, Host> hosts = new Dictionary<int, Host>();
        private static readonly Queue<(NetworkEventType type, int host, int connection, int channel, byte[] payload)> events = new Queue<(NetworkEventType, int, int, int, byte[])>();
        private static readonly byte[] packet = new byte[65536];
        private static int nextHost;

        // Nothing is shared between hosts here, so there is nothing to set up.
        public static void Init(GlobalConfig config)
        {
        }

        public static int AddHost(HostTopology topology, int port = 0, string ip = null)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                socket.Bind(new IPEndPoint(ip == null ? IPAddress.Any : Resolve(ip), port));
            }
            catch (Exception exception) when (exception is SocketException || exception is InvalidOperationException)
            {
                socket.Dispose();
                return -1;
            }
            hosts.Add(nextHost, new Host { socket = socket, topology = topology });
            return nextHost++;
        }

        public static int AddWebsocketHost(HostTopology topology, int port, string ip)
        {
            return AddHost(topology, port, ip);
        }

        public static bool RemoveHost(int hostId)
        {
            if (!hosts.Remove(hostId, out Host host))
            {
                return false;
            }
            host.socket.Dispose();
            return true;
        }

        public static int Connect(int hostId, string address, int port, int exceptionConnectionId, out byte error)
        {
            if (!hosts.TryGetValue(hostId, out Host host))
            {
                error = WrongHost;
                return 0;
            }
            IPEndPoint peer;
            try
            {
                peer = new IPEndPoint(Resolve(address), port);
            }
            catch (Exception exception) when (exception is SocketException || exception is InvalidOperationException)
            {
                error = DNSFailure;
                return 0;
            }
            error = 0;
            SendPacket(host, peer, ConnectRequest);
            return AddConnection(host, peer, false);
        }

        public static bool Disconnect(int hostId, int connectionId, out byte error)
        {
            if (!FindConnection(hostId, connectionId, out Host host, out Connection connection, out error))
            {
                return false;
            }
            SendPacket(host, connection.peer, Disconnection);
            EndConnection(hostId, host, connectionId);
            return true;
        }

        public static void GetConnectionInfo(int hostId, int connectionId, out string address, out int port, out Types.NetworkID network, out Types.NodeID dstNode, out byte error)
        {
            network = default;
            dstNode = default;
            bool found = FindConnection(hostId, connectionId, out _, out Connection connection, out error);
            address = found ? connection.peer.Address.ToString() : null;
            port = found ? connection.peer.Port : 0;
        }

        /// <summary>
        /// The channel id is sent without checking that the config added it. Unity reports
        /// WrongChannel for a channel it does not know.
        /// </summary>
        public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
        {
            if (!FindConnection(hostId, connectionId, out Host host, out Connection connection, out error))
            {
                return false;
            }
            byte[] message = new byte[size + 2];
            message[0] = Data;
            message[1] = (byte)channelId;
            Array.Copy(buffer, 0, message, 2, size);
            host.socket.SendTo(message, connection.peer);
            return true;
        }

        /// <summary>
        /// Returns the next event of any host without waiting, or Nothing when there is none.
        /// </summary>
        public static NetworkEventType Receive(out int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
        {
            if (events.Count == 0)
            {
                Poll();
            }
            error = 0;
            receivedSize = 0;
            if (!events.TryDequeue(out var next))
            {
                hostId = connectionId = channelId = 0;
                return NetworkEventType.Nothing;
            }
            (_, hostId, connectionId, channelId, _) = next;
            // bufferSize is ignored here: a payload longer than buffer makes Array.Copy throw.
            // Unity instead sets error to MessageToLong.
            if (next.payload != null)
            {
                receivedSize = next.payload.Length;
                Array.Copy(next.payload, buffer, receivedSize);
            }
            return next.type;
        }

        private static void Poll()
        {
            foreach ((int hostId, Host host) in hosts)
            {
                while (host.socket.Available > 0)
                {
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    int length = host.socket.ReceiveFrom(packet, ref from);
                    Handle(hostId, host, (IPEndPoint)from, length);
                }
                foreach (var (connectionId, connection) in host.connections.Where(pair => !pair.Value.connected && pair.Value.deadline < Environment.TickCount64).ToList())
                {
                    EndConnection(hostId, host, connectionId);
                }
            }
        }

        private static void Handle(int hostId, Host host, IPEndPoint from, int length)
        {
            int connectionId = host.connections.FirstOrDefault(pair => pair.Value.peer.Equals(from)).Key;
            if (packet[0] == ConnectRequest)
            {
                // A host takes peers while it has fewer than its topology allows.
                if (host.connections.Count >= host.topology.MaxDefaultConnections)
                {
                    SendPacket(host, from, ConnectRefuse);
                    return;
                }
                SendPacket(host, from, ConnectAccept);
                events.Enqueue((NetworkEventType.ConnectEvent, hostId, AddConnection(host, from, true), 0, null));
            }
            else if (!host.connections.TryGetValue(connectionId, out Connection connection))
            {
                return;
            }
            else if (packet[0] == ConnectAccept)
            {
                connection.connected = true;
                events.Enqueue((NetworkEventType.ConnectEvent, hostId, connectionId, 0, null));
            }
            else if (packet[0] == Data)
            {
                events.Enqueue((NetworkEventType.DataEvent, hostId, connectionId, packet[1], packet[2..length]));
            }
            else
            {
                EndConnection(hostId, host, connectionId);
            }
        }

        // Ends a connection, with a DisconnectEvent on this side.
        private static void EndConnection(int hostId, Host host, int connectionId)
        {
            host.connections.Remove(connectionId);
            events.Enqueue((NetworkEventType.DisconnectEvent, hostId, connectionId, 0, null));
        }

        private static int AddConnection(Host host, IPEndPoint peer, bool connected)
        {
            host.connections.Add(host.nextConnection, new Connection { peer = peer, connected = connected, deadline = Environment.TickCount64 + ConnectTimeoutMilliseconds });
            return host.nextConnection++;
        }

        private static bool FindConnection(int hostId, int connectionId, out Host host, out Connection connection, out byte error)
        {
            connection = null;
            error = !hosts.TryGetValue(hostId, out host) ? WrongHost : !host.connections.TryGetValue(connectionId, out connection) ? WrongConnection : (byte)0;
            return error == 0;
        }

        private static void SendPacket(Host host, IPEndPoint peer, byte kind)
        {
            host.socket.SendTo(new[] { kind }, peer);
        }

        private static IPAddress Resolve(string address)
        {
            return Dns.GetHostAddresses(address).First(candidate => candidate.AddressFamily == AddressFamily.InterNetwork);
        }
    }
}

namespace UnityEngine.Networking.Types
{
    public enum NetworkID : ulong
    {
    }

    public enum NodeID : ushort
    {
    }
}
