/*
 * Tests the controller rules against a local peer that reads what the client sends and writes
 * replies. These rules are queue order by priority, resending an unanswered command, and raising
 * received text only once a reply ends. Events records every event each watched controller raises,
 * and WaitFor lets a test wait on them.
 */
using System.Linq;
using System.Threading;
using Xunit;

namespace ConnLib.Tests
{
    /// <summary>
    /// The rules of the command queue and the receive buffer, through a TelnetCtrl and a plain peer.
    /// </summary>
    public class ControllerTests
    {
        [Fact]
        public void PriorityZeroGoesFirstWhileNegativeOrPastTheCountAppends()
        {
            using var peer = new Peer();
            var client = new TelnetCtrl { WaitTimeout = 300 };
            try
            {
                client.Connect("127.0.0.1", peer.Port);
                peer.Accept();

                client.Send("a");
                client.Send("b");
                client.Send("c", 0);
                client.Send("d", 1);
                client.Send("e", 99);
                client.Send("f", -5);

                // The queue starts as a,b. Priority 0 puts c first, giving c,a,b, and priority 1
                // puts d second, giving c,d,a,b. Both 99 and -5 append, so the peer reads
                // c,d,a,b,e,f.
                Assert.Equal(new[] { "c", "d", "a", "b", "e", "f" }, Enumerable.Range(0, 6).Select(_ => peer.ReadLine()));
            }
            finally
            {
                client.Disconnect();
            }
        }

        /// <summary>
        /// The peer never answers "a". After WaitTimeout, retry sends "a" again; without it, "b"
        /// goes next.
        /// </summary>
        [Theory]
        [InlineData(true, "a")]
        [InlineData(false, "b")]
        public void WithRetryACommandWithoutReplyIsSentAgain(bool retry, string second)
        {
            using var peer = new Peer();
            var client = new TelnetCtrl { WaitTimeout = 300, EnableRetry = retry };
            var events = new Events();
            events.Watch(client);
            try
            {
                client.Connect("127.0.0.1", peer.Port);
                peer.Accept();
                // a reply lets the next command go at once
                peer.Write("ready\r\n");
                // The event carries the reply exactly as received, line end included.
                Assert.NotNull(events.WaitFor("ready\r\n"));

                client.Send("a");
                client.Send("b");

                Assert.Equal("a", peer.ReadLine());
                Assert.Equal(second, peer.ReadLine());
            }
            finally
            {
                client.Disconnect();
            }
        }

        [Fact]
        public void AReplyIsRaisedOnceWholeAndUnterminatedTextStaysBuffered()
        {
            using var peer = new Peer();
            var client = new TelnetCtrl();
            var events = new Events();
            events.Watch(client);
            try
            {
                client.Connect("127.0.0.1", peer.Port);
                peer.Accept();
                // Watching must see the connection first, so the peer's writes land on a live
                // link.
                Assert.NotNull(events.WaitFor("connect"));

                peer.Write("O");
                Thread.Sleep(300);
                peer.Write("K\r");
                Thread.Sleep(300);
                peer.Write("\n");
                // The pieces arrive 300 ms apart. "O" is held back, "K\r" completes "OK\r", which
                // is raised once, and the lone "\n" is raised on its own.
                Assert.Equal("OK\r", events.WaitFor(_ => true));
                Assert.Equal("\n", events.WaitFor(_ => true));

                peer.Write("partial");
                // Text with no CR, LF or EOT raises nothing within 500 ms. EOT then releases it as
                // one message with the earlier part.
                Assert.Null(events.WaitFor(_ => true, 500));
                peer.Write(" end" + Controller.EOT);
                Assert.Equal("partial end" + Controller.EOT, events.WaitFor(_ => true));
            }
            finally
            {
                client.Disconnect();
            }
        }

        [Fact]
        public void FailedConnectsRaiseAnErrorAndEmptyNamesDoNothing()
        {
            var telnet = new TelnetCtrl();
            var serial = new RS232Ctrl();
            var events = new Events();
            events.Watch(telnet);
            events.Watch(serial);

            // No one listens on the free port, so the connect fails with an "error: " event and
            // the client stays disconnected.
            telnet.Connect("127.0.0.1", Ports.FreeTcp());
            Assert.NotNull(events.WaitFor(message => message.StartsWith("error: ")));
            Assert.False(telnet.IsConnected);

            serial.Connect("/dev/ttyNoSuchDevice", 19200);
            Assert.NotNull(events.WaitFor(message => message.StartsWith("error: ")));
            Assert.False(serial.IsConnected);

            var quiet = new Events();
            foreach (var ctrl in new Controller[] { new TelnetCtrl(), new RS232Ctrl(), new UdpBase(), new UdpCtrl(), new UdpServer() })
            {
                quiet.Watch(ctrl);
                // An empty name on any of the five controllers leaves them disconnected, and quiet
                // records no event at all.
                ctrl.Connect("", 23);
                Assert.False(ctrl.IsConnected);
            }
            Assert.Empty(quiet);
        }
    }
}
