using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ConnLib;

namespace ConnLib.Tests
{
    static class Ports
    {
        public static int FreeTcp()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static int FreeUdp()
        {
            using var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)client.Client.LocalEndPoint).Port;
        }
    }

    /// <summary>
    /// Collects what a transport raises, as text, so a test can wait for it with a bound.
    /// </summary>
    class Events : BlockingCollection<string>
    {
        public void Watch(Controller ctrl)
        {
            ctrl.ConnectionHandler += (sender, connected) => Add(connected ? "connect" : "disconnect");
            ctrl.ReceiverHandler += (sender, message) => Add(message);
            ctrl.ErrorHandler += (sender, error) => Add("error: " + error);
        }

        /// <summary>
        /// The first item that matches within the bound, skipping the others; null on timeout.
        /// </summary>
        public string WaitFor(Func<string, bool> match, int milliseconds = 5000)
        {
            var clock = Stopwatch.StartNew();
            while (TryTake(out var item, Math.Max(0, milliseconds - (int)clock.ElapsedMilliseconds)))
            {
                if (match(item))
                    return item;
            }
            return null;
        }

        public string WaitFor(string text, int milliseconds = 5000) => WaitFor(item => item == text, milliseconds);
    }

    /// <summary>
    /// A plain TCP peer on loopback, so a test controls what a TelnetCtrl reads and when.
    /// </summary>
    sealed class Peer : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        TcpClient client;
        StreamReader reader;

        public Peer() => listener.Start();

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Accept()
        {
            var accept = listener.AcceptTcpClientAsync();
            if (!accept.Wait(5000))
                throw new TimeoutException("no client connected");
            client = accept.Result;
            client.ReceiveTimeout = 5000;
            reader = new StreamReader(client.GetStream(), Encoding.ASCII);
        }

        public string ReadLine() => reader.ReadLine();

        public void Write(string text) => client.GetStream().Write(Encoding.ASCII.GetBytes(text));

        public void Dispose()
        {
            client?.Close();
            listener.Stop();
        }
    }
}
