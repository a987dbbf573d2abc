/*
 * Tests WindNetwork end to end over loopback UDP. Each test hosts and connects, then calls
 * PlayFramesUntil, which sends Update to the object named Network until the handlers below have
 * recorded the awaited events, and then checks the recorded lists. The handlers are added in the
 * constructor and removed in Dispose, which also closes every id kept in hosts. Because xUnit
 * makes a new instance for each test and disposes it, every test starts with no handlers or open
 * ports left over. Ids are longs that pack a host number and a connection number.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace NorroRix.Network.Tests
{
    // WindNetwork's state is static, so its tests stay in this one class and run one at a time.
    public class WindNetworkTests : IDisposable
    {
        private readonly List<long> connected = new List<long>();
        private readonly List<long> disconnected = new List<long>();
        private readonly List<(long id, string text)> received = new List<(long, string)>();
        /// <summary>
        /// Ids that Dispose passes to CloseHost: clients, and hosts in the form
        /// HostConnectionToID(host, 0).
        /// </summary>
        private readonly List<long> hosts = new List<long>();
        // The connection that answers each string it receives with "re: " and the same string.
        private long answering = -1;

        public WindNetworkTests()
        {
            WindNetwork.onConnected += OnConnected;
            WindNetwork.onDisconnected += OnDisconnected;
            WindNetwork.onDatagramReceived += OnDatagramReceived;
        }

        public void Dispose()
        {
            WindNetwork.onConnected -= OnConnected;
            WindNetwork.onDisconnected -= OnDisconnected;
            WindNetwork.onDatagramReceived -= OnDatagramReceived;
            foreach (long id in hosts)
            {
                WindNetwork.CloseHost(id);
            }
        }

        private void OnConnected(long id, int receiveLength, Datagram receiveDatagram, Datagram sendDatagram)
        {
            connected.Add(id);
        }

        private void OnDisconnected(long id, int receiveLength, Datagram receiveDatagram, Datagram sendDatagram)
        {
            disconnected.Add(id);
        }

        private void OnDatagramReceived(long id, int receiveLength, Datagram receiveDatagram, Datagram sendDatagram)
        {
            receiveDatagram.Read(out string text);
            received.Add((id, text));
            if (id == answering)
            {
                sendDatagram.Write("re: " + text);
                WindNetwork.SendReliable(id);
            }
        }

        // Plays the engine's frame loop until the awaited event has come.
        private static void PlayFramesUntil(Func<bool> done)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done())
            {
                // Ten seconds is well past the 3000 ms in which an unanswered connect attempt
                // ends, so a missing event fails the test instead of hanging it.
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "the awaited event did not come");
                GameObject.Find("Network").SendMessage("Update");
            }
        }

        // A free loopback port whose next port, for the web host, is free too.
        private static int FreePorts()
        {
            // Retries until the port after the one the system picked is free as well. Both sockets
            // are closed on return, giving the two ports back for the hosts.
            while (true)
            {
                using Socket first = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                using Socket next = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // Port 0 lets the system choose an unused port.
                first.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                int port = ((IPEndPoint)first.LocalEndPoint).Port;
                try
                {
                    next.Bind(new IPEndPoint(IPAddress.Loopback, port + 1));
                    return port;
                }
                catch (SocketException)
                {
                }
            }
        }

        private long Connect(string address)
        {
            long client = WindNetwork.ConnectTo(address);
            hosts.Add(client);
            // Waits for this client's own connect event; the server side raises its own, with a
            // different id.
            PlayFramesUntil(() => connected.Contains(client));
            return client;
        }

        private (string address, long server, long client) HostAndConnect()
        {
            string address = "127.0.0.1:" + FreePorts();
            WindNetwork.HostServer(address, out int host, out int webhost);
            hosts.Add(WindNetwork.HostConnectionToID(host, 0));
            hosts.Add(WindNetwork.HostConnectionToID(webhost, 0));
            long client = Connect(address);
            // Both sides raise onConnected, so the one id that is not the client's belongs to the
            // server's side of the connection.
            return (address, connected.Single(id => id != client), client);
        }

        [Fact]
        public void ClientAndServerConnectAndExchangeDatagrams()
        {
            string address = "127.0.0.1:" + FreePorts();
            WindNetwork.HostServer(address);
            long client = Connect(address);
            long server = connected.Single(id => id != client);
            // This overload of HostServer gives no host numbers, so the server's connection id is
            // what Dispose closes.
            hosts.Add(server);
            answering = server;
            WindNetwork.SendDatagram.Write("hello");
            WindNetwork.SendReliable(client);
            // Two entries are expected: the server's hello, and the client's copy of the answer
            // that OnDatagramReceived sent back.
            PlayFramesUntil(() => received.Count == 2);
            Assert.Equal(new[] { (server, "hello"), (client, "re: hello") }, received);
        }

        [Fact]
        public void FragmentedChannelsDeliverLargeAndSmallPayloads()
        {
            (_, long server, long client) = HostAndConnect();
            string large = new string('x', 40000);
            WindNetwork.SendDatagram.Write(large);
            // The large string goes on the reliable fragmented channel and a short one on the
            // unreliable fragmented channel. Both must reach the server, in sending order.
            WindNetwork.SendReliableFragmented(client);
            WindNetwork.SendDatagram.Reset().Write("small");
            WindNetwork.SendUnreliableFragmented(client);
            PlayFramesUntil(() => received.Count == 2);
            Assert.Equal(new[] { (server, large), (server, "small") }, received);
        }

        [Fact]
        public void DataStartingWithUIsNotHandedOn()
        {
            (_, long server, long client) = HostAndConnect();
            // A leading 'u' char marks data that is not handed on. "hidden" is sent first, so had
            // it been handed on it would be the first entry.
            WindNetwork.SendDatagram.Write('u').Write("hidden");
            WindNetwork.SendReliable(client);
            WindNetwork.SendDatagram.Reset().Write("shown");
            WindNetwork.SendReliable(client);
            PlayFramesUntil(() => received.Count > 0);
            Assert.Equal(new[] { (server, "shown") }, received);
        }

        [Fact]
        public void DisconnectReachesBothSidesAndClosedPortsHostAgain()
        {
            (string address, long server, long client) = HostAndConnect();
            WindNetwork.Disconnect(client);
            // The client's event comes first, because its own Disconnect queues it before the
            // server's host has received the packet.
            PlayFramesUntil(() => disconnected.Count == 2);
            Assert.Equal(new[] { client, server }, disconnected);

            WindNetwork.HostServer(address, out int busy, out int busyWeb);
            // The address is still held by the open hosts, so both host numbers come back as -1.
            Assert.Equal((-1, -1), (busy, busyWeb));
            hosts.ForEach(WindNetwork.CloseHost);
            // Cleared so that Dispose does not close these hosts a second time.
            hosts.Clear();
            WindNetwork.HostServer(address, out int host, out int webhost);
            hosts.Add(WindNetwork.HostConnectionToID(host, 0));
            hosts.Add(WindNetwork.HostConnectionToID(webhost, 0));
            Assert.True(host >= 0 && webhost >= 0);
        }

        [Fact]
        public void LoopbackPeersHaveTheLoopbackAddress()
        {
            (_, long server, long client) = HostAndConnect();
            Assert.Equal("127.0.0.1", WindNetwork.GetIPAddress(server));
            Assert.Equal("127.0.0.1", WindNetwork.GetIPAddress(client));
        }

        [Fact]
        public void HostRefusesPeersPastMaxConnections()
        {
            int max = WindNetwork.MaxConnections;
            try
            {
                // MaxConnections is shared static state, so the finally puts the old value back
                // for later tests.
                WindNetwork.MaxConnections = 1;
                Assert.Equal(1, WindNetwork.MaxConnections);
                (string address, _, _) = HostAndConnect();
                long second = WindNetwork.ConnectTo(address);
                hosts.Add(second);
                // The host already holds the first client, so the second is refused and gets only
                // a disconnect. The 2 connect events are the first client's and the server side's.
                PlayFramesUntil(() => disconnected.Contains(second));
                Assert.Equal(2, connected.Count);
            }
            finally
            {
                WindNetwork.MaxConnections = max;
            }
        }

        [Fact]
        public void FailedConnectionsGiveMinusOneOrEndInDisconnect()
        {
            // The host that a failed attempt added is removed again; hosts are numbered in order.
            int before = NetworkTransport.AddHost(new HostTopology(new ConnectionConfig(), 1));
            NetworkTransport.RemoveHost(before);
            // The .invalid name never resolves, so ConnectTo fails at once.
            Assert.Equal(-1, WindNetwork.ConnectTo("no-such-host.invalid:7777"));
            Assert.False(NetworkTransport.RemoveHost(before + 1));
            // Nothing listens on a free port, so the attempt gets no answer and ends in a
            // disconnect after the 3000 ms connect timeout, with no connect event.
            long client = WindNetwork.ConnectTo("127.0.0.1:" + FreePorts());
            hosts.Add(client);
            PlayFramesUntil(() => disconnected.Contains(client));
            Assert.Empty(connected);
        }

        [Fact]
        public void IdsPackHostAndConnection()
        {
            long id = WindNetwork.HostConnectionToID(2, 5);
            // 2 × 2^32 + 5 = 8589934592 + 5, so the host fills the upper 32 bits and the
            // connection the lower 32.
            Assert.Equal(8589934597, id);
            Assert.Equal((2, 5), (WindNetwork.HostFromID(id), WindNetwork.ConnectionFromID(id)));
        }

        [Fact]
        public void ClientsConnectToTheWebHostOnTheNextPort()
        {
            int port = FreePorts();
            WindNetwork.HostServer("127.0.0.1:" + port, out int host, out int webhost);
            hosts.Add(WindNetwork.HostConnectionToID(host, 0));
            hosts.Add(WindNetwork.HostConnectionToID(webhost, 0));
            Assert.True(host >= 0 && webhost >= 0 && host != webhost);
            // port + 1 is the web host's port, which FreePorts made sure was free, so the server
            // side's id carries webhost's number.
            long client = Connect("127.0.0.1:" + (port + 1));
            Assert.Equal(webhost, WindNetwork.HostFromID(connected.Single(id => id != client)));
        }
    }
}
