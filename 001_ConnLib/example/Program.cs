// Drives each job of ConnLib from the command line. Lines typed on standard input are sent;
// every received message, connection change and error is printed with its sender.
using System;
using System.Collections.Generic;
using System.Net;
using ConnLib;
using DiscoveryLib;

// Printed to standard error, followed by exit code 2, when there are too few arguments or the
// command is unknown.
const string Usage = @"Usage:
  telnet-client <host> <port>
  telnet-server <port>
  serial <port name> <baud rate>
  udp-client <ip> <port>
  udp-server <port>                 (typed lines go back to the last sender)
  discovery <listen port> <address> <send port>
                                    (type: discover | save <mac> <new ip> | reboot <mac>)";

int needed = args.Length == 0 ? 2 : args[0] switch { "telnet-server" or "udp-server" => 2, "discovery" => 4, _ => 3 };
if (args.Length < needed)
{
    Console.Error.WriteLine(Usage);
    return 2;
}

switch (args[0])
{
    case "telnet-client":
    case "serial":
    case "udp-client":
        {
            // These three modes use the same Controller calls. The second argument is a host or
            // port name, and the third is a port or baud rate; int.Parse throws on anything that
            // is not a number.
            Controller ctrl = args[0] == "telnet-client" ? new TelnetCtrl() : args[0] == "serial" ? new RS232Ctrl() : new UdpBase();
            Hook(ctrl);
            ctrl.Connect(args[1], int.Parse(args[2]));
            // This blocks until standard input ends, and only then disconnects.
            ForEachLine(line => ctrl.Send(line));
            ctrl.Disconnect();
            break;
        }
    case "telnet-server":
        {
            var server = new TelnetServer();
            server.ServerConnectHandler += (sender, listening) => Print(sender, listening ? "listening" : "stopped");
            server.ServerReceiverHandler += (sender, message) => Print(sender, "received", message);
            server.ServerErrorHandler += (sender, error) => Print(sender, "error", error);
            server.StartListening(int.Parse(args[1]));
            ForEachLine(server.SendMessage);
            server.StopListening();
            break;
        }
    case "udp-server":
        {
            var server = new UdpServer();
            // A separate UdpBase does the sending. It is reconnected to the server's
            // RemoteIpAddress, paired with the port of whoever sent last.
            var replier = new UdpBase();
            // The receive handler writes lastSender. target remembers where the replier is
            // connected, so it is reconnected only when the sender changes.
            IPEndPoint lastSender = null, target = null;
            Hook(server);
            Hook(replier);
            // A sender that is not an IPEndPoint sets lastSender back to null.
            server.ReceiverHandler += (sender, message) => lastSender = sender as IPEndPoint;
            server.Connect("127.0.0.1", int.Parse(args[1]));
            ForEachLine(line =>
            {
                if (lastSender == null)
                {
                    Console.WriteLine("nothing received yet, so there is no one to reply to");
                    return;
                }
                // IPEndPoint equality compares address and port. On the first reply target is
                // null, so Equals is false and the replier connects.
                if (!lastSender.Equals(target))
                {
                    target = lastSender;
                    replier.Connect(server.RemoteIpAddress, target.Port);
                }
                replier.Send(line);
            });
            replier.Disconnect();
            server.Disconnect();
            break;
        }
    case "discovery":
        {
            var discovery = new Discovery(int.Parse(args[1]), args[2], int.Parse(args[3]));
            // Replies are keyed by MAC text. Both the DiscoveryChanged handler and the input loop
            // use this dictionary, so every access takes its lock.
            var found = new Dictionary<string, DiscoveryInfo>();
            discovery.DiscoveryChanged += (sender, info) =>
            {
                // A later reply from the same MAC replaces the earlier one.
                lock (found) found[info.sMacAddr] = info;
                Print(sender, "found", Environment.NewLine + info);
            };
            discovery.ErrorOccurred += (sender, error) => Print(sender, "error", error);
            discovery.Connect();
            discovery.DiscoveryRequest();
            ForEachLine(line =>
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                DiscoveryInfo unit = null;
                lock (found)
                {
                    // Every line of two or more words must name a known MAC, even an unknown
                    // command. The lookup is uppercased because stored MACs read like
                    // 02:00:00:AB:40:38, so "reboot 02:00:00:ab:40:38" still matches.
                    if (words.Length > 1 && !found.TryGetValue(words[1].ToUpperInvariant(), out unit))
                    {
                        Console.WriteLine("no unit found with MAC {0}", words[1]);
                        return;
                    }
                }
                // Each branch checks the exact word count. The save and reboot branches are
                // reached only after the lookup above found the unit, so unit is not null there.
                if (words.Length == 1 && words[0] == "discover")
                    discovery.DiscoveryRequest();
                else if (words.Length == 3 && words[0] == "save")
                {
                    // Only the IP is replaced. The other fields from the stored reply are sent
                    // back unchanged.
                    unit.sIpAddr = words[2];
                    discovery.SaveRequest(unit.cMAC, unit);
                }
                else if (words.Length == 2 && words[0] == "reboot")
                    discovery.RebootRequest(unit.cMAC);
                else
                    Console.WriteLine("type: discover | save <mac> <new ip> | reboot <mac>");
            });
            discovery.Dispose();
            break;
        }
    default:
        Console.Error.WriteLine(Usage);
        return 2;
}
return 0;

static void Hook(Controller ctrl)
{
    ctrl.ConnectionHandler += (sender, connected) => Print(sender, connected ? "connected" : "disconnected");
    ctrl.ReceiverHandler += (sender, message) => Print(sender, "received", message);
    ctrl.ErrorHandler += (sender, error) => Print(sender, "error", error);
}

// Trailing CR and LF are trimmed so a received "OK\r\n" prints as "[sender] received OK" on one
// line.
static void Print(object sender, string what, string text = "")
{
    Console.WriteLine("[{0}] {1} {2}", sender, what, text.TrimEnd('\r', '\n'));
}

// Empty lines are skipped. The loop ends when ReadLine returns null at the end of input.
static void ForEachLine(Action<string> send)
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        if (line.Length > 0)
            send(line);
    }
}
