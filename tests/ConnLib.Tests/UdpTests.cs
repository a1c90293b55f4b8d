/*
 * Tests the UDP transports on loopback: a UdpServer receives, UdpBase instances send, and UdpCtrl
 * sends from a list of local endpoints. Received turns a controller's ReceiverHandler into a
 * blocking queue of sender endpoint and message, so each test can take with a 5 s bound. One test
 * exchanges a datagram each way, one expects exactly one datagram from each endpoint
 * GetLocalEndPoints returns, and one replaces that list with an unbindable entry and checks that
 * delivery goes on while an error is raised.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace ConnLib.Tests
{
    public class UdpTests
    {
        /// <summary>
        /// Sends from the given local addresses, as if the scan had found them.
        /// </summary>
        class ScanningUdpCtrl : UdpCtrl
        {
            /// <summary>
            /// The setter is write-only and replaces the inherited ipLocalEndPoints field, so a
            /// test chooses the endpoints that Send uses.
            /// </summary>
            public IPEndPoint[] LocalEndPoints { set { ipLocalEndPoints = value; } }
        }

        static BlockingCollection<(IPEndPoint Sender, string Message)> Received(Controller ctrl)
        {
            var received = new BlockingCollection<(IPEndPoint, string)>();
            // The cast assumes the controller passes the remote endpoint as sender; it throws
            // InvalidCastException otherwise.
            ctrl.ReceiverHandler += (sender, message) => received.Add(((IPEndPoint)sender, message));
            return received;
        }

        [Fact]
        public void ClientAndServerExchangeADatagramEachWay()
        {
            int port = Ports.FreeUdp();
            var server = new UdpServer();
            var client = new UdpBase();
            var replier = new UdpBase();
            var atServer = Received(server);
            var atClient = Received(client);
            try
            {
                server.Connect("127.0.0.1", port);
                client.Connect("127.0.0.1", port);
                Assert.True(server.IsConnected && client.IsConnected);

                client.Send("ping");
                Assert.True(atServer.TryTake(out var request, 5000));
                // The message arrives with Environment.NewLine added after the sent text.
                Assert.Equal("ping" + System.Environment.NewLine, request.Message);
                Assert.Equal("127.0.0.1", server.RemoteIpAddress);

                // the server only listens, so the reply goes out through a client at the sender's endpoint
                replier.Connect(server.RemoteIpAddress, request.Sender.Port);
                replier.Send("pong");
                Assert.True(atClient.TryTake(out var reply, 5000));
                Assert.Equal("pong" + System.Environment.NewLine, reply.Message);
            }
            finally
            {
                replier.Disconnect();
                client.Disconnect();
                server.Disconnect();
            }
        }

        [Fact]
        public void UdpCtrlSendsOneDatagramFromEveryLocalIPv4Address()
        {
            // Sorting both lists makes the comparison independent of the order in which datagrams
            // arrive.
            var expected = UdpBase.GetLocalEndPoints().Select(endPoint => endPoint.Address.ToString()).OrderBy(a => a).ToList();
            Assert.NotEmpty(expected);
            int port = Ports.FreeUdp();
            var server = new UdpServer();
            var sender = new UdpCtrl(false, true);
            var atServer = Received(server);
            try
            {
                server.Connect("127.0.0.1", port);
                sender.Connect("127.0.0.1", port);
                sender.Send("scan");

                var senders = new List<string>();
                // Stops once one datagram per expected address has arrived, or after 5 s with
                // nothing new. With two addresses, that is two takes and then an exit; a missing
                // datagram leaves the list short and the assert fails.
                while (senders.Count < expected.Count && atServer.TryTake(out var datagram, 5000))
                    senders.Add(datagram.Sender.Address.ToString());
                Assert.Equal(expected, senders.OrderBy(a => a));

                // and no more than one from each
                Thread.Sleep(500);
                // The half-second pause gives any extra datagram time to arrive, so an empty queue
                // shows the count matched exactly.
                Assert.Empty(atServer);
            }
            finally
            {
                sender.Disconnect();
                server.Disconnect();
            }
        }

        [Fact]
        public void UdpCtrlGoesOnSendingFromTheOtherAddressesWhenOneCannotBeBound()
        {
            // a port held by another socket stands for an address that can no longer be bound
            using var taken = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            int port = Ports.FreeUdp();
            var server = new UdpServer();
            var sender = new ScanningUdpCtrl();
            var atServer = Received(server);
            var errors = new Events();
            errors.Watch(sender);
            try
            {
                server.Connect("127.0.0.1", port);
                sender.Connect("127.0.0.1", port);
                // The occupied endpoint comes first, and loopback port 0 lets the system pick a
                // free port for the second entry.
                sender.LocalEndPoints = new[] { (IPEndPoint)taken.Client.LocalEndPoint, new IPEndPoint(IPAddress.Loopback, 0) };
                sender.Send("first");
                // A second Send checks that the failure on the held endpoint does not stop later
                // sends.
                sender.Send("second");

                Assert.True(atServer.TryTake(out var first, 5000));
                Assert.Equal("first" + System.Environment.NewLine, first.Message);
                Assert.True(atServer.TryTake(out var second, 5000));
                Assert.Equal("second" + System.Environment.NewLine, second.Message);
                // Only the prefix added by Events is matched, because the error text itself comes
                // from the failed bind.
                Assert.NotNull(errors.WaitFor(message => message.StartsWith("error: ")));
            }
            finally
            {
                sender.Disconnect();
                server.Disconnect();
            }
        }
    }
}
