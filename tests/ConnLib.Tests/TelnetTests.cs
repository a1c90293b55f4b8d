/*
 * Runs a loopback round trip between a TelnetServer and a TelnetCtrl: listen on a free port,
 * connect, send one line each way, then disconnect, checking every step by waiting on the text
 * events each side raises. The finally block stops both sides even after a failed assert.
 */
using System;
using Xunit;

namespace ConnLib.Tests
{
    public class TelnetTests
    {
        [Fact]
        public void ClientAndServerConnectExchangeALineEachWayAndDisconnect()
        {
            int port = Ports.FreeTcp();
            var server = new TelnetServer();
            // The server's events arrive only through ServerReceiverHandler, so its connect and
            // disconnect notices are awaited as plain text messages there.
            var atServer = new Events();
            server.ServerReceiverHandler += (sender, message) => atServer.Add(message);
            var client = new TelnetCtrl { WaitTimeout = 200 };
            var atClient = new Events();
            atClient.Watch(client);
            try
            {
                server.StartListening(port);
                Assert.True(server.IsListening);

                client.Connect("127.0.0.1", port);
                Assert.NotNull(atClient.WaitFor("connect"));
                Assert.NotNull(atServer.WaitFor("connect"));

                client.Send("hello");
                // A received line carries Environment.NewLine after the sent text, so "hello" is
                // matched with the line ending added.
                Assert.NotNull(atServer.WaitFor("hello" + Environment.NewLine));
                server.SendMessage("world");
                Assert.NotNull(atClient.WaitFor("world" + Environment.NewLine));

                client.Disconnect();
                Assert.NotNull(atClient.WaitFor("disconnect"));
                // the server's side notices the closed link and stops its threads (up to 5 s each)
                Assert.NotNull(atServer.WaitFor("disconnect", 15000));
            }
            finally
            {
                // Runs whether or not an assert failed, so the socket and the listener are
                // released before the next test.
                client.Disconnect();
                server.StopListening();
            }
        }
    }
}
