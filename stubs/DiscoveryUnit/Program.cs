// Stand-in for one video-wall unit on the network: a device, which this project cannot have
// here. It plays the unit's side of the discovery protocol laid out in DiscoveryCtrl's summary:
// it answers both discovery requests with its current settings, applies a save addressed to its
// MAC, prints a reboot addressed to its MAC and ignores requests for another MAC.
//
// Usage: DiscoveryUnit <listen port> <reply port> [field=value ...]
// Fields: mac ip mode subnet gateway dns web telnet product name sn fw hw description vendor protocol

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DiscoveryLib;

/// <summary>
/// Main turns the field=value arguments into a DiscoveryInfo, and Run then loops on Receive until
/// Dispose closes the socket; Handle writes an accepted save into that same Info, so later replies
/// carry the saved settings. A reboot addressed to the unit only raises Printed: the socket stays
/// open, the settings are kept and nothing is sent back, whereas the protocol's reboot request asks
/// a real unit to restart.
/// </summary>
public sealed class DiscoveryUnit : IDisposable
{
    private readonly UdpClient socket;
    private readonly int replyPort;

    public DiscoveryInfo Info { get; }
    public event Action<string> Printed;

    public DiscoveryUnit(int listenPort, int replyPort, DiscoveryInfo info)
    {
        socket = new UdpClient(listenPort);
        this.replyPort = replyPort;
        Info = info;
    }

    /// <summary>
    /// Answers requests until Dispose closes the socket.
    /// </summary>
    public void Run()
    {
        try
        {
            while (true)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                var request = socket.Receive(ref from);
                if (request.Length > 0)
                    Handle(request, from);
            }
        }
        catch (ObjectDisposedException) { }
        catch (SocketException) { }
    }

    public void Dispose() => socket.Close();

    private void Handle(byte[] request, IPEndPoint from)
    {
        byte type = request[0];
        bool toMe = request.Length >= 7 && request.Skip(1).Take(6).SequenceEqual(Info.cMAC);
        if (type == DiscoveryCtrl.DISCOVERY_REQUEST || type == DiscoveryCtrl.DiscoveryRequest_U330()[0])
        {
            var reply = Reply(Info);
            socket.Send(reply, reply.Length, new IPEndPoint(from.Address, replyPort));
            Print($"discovery from {from}, replied to {from.Address}:{replyPort}");
        }
        else if ((type != DiscoveryCtrl.SAVE_REQUEST && type != DiscoveryCtrl.REBOOT_REQUEST) || !toMe)
        {
            Print($"ignored request 0x{type:X2} from {from}");
        }
        else if (type == DiscoveryCtrl.REBOOT_REQUEST)
        {
            Print("reboot");
        }
        else if (request.Length >= 24)
        {
            Info.iIpMode = request[7];
            Info.sIpAddr = new IPAddress(request[8..12]).ToString();
            Info.sSubnet = new IPAddress(request[12..16]).ToString();
            Info.sGateway = new IPAddress(request[16..20]).ToString();
            Info.sDNS = new IPAddress(request[20..24]).ToString();
            Print($"saved mode {Info.iIpMode} ip {Info.sIpAddr} subnet {Info.sSubnet} gateway {Info.sGateway} dns {Info.sDNS}");
        }
    }

    /// <summary>
    /// The unit's discovery reply for the given settings.
    /// </summary>
    public static byte[] Reply(DiscoveryInfo info)
    {
        var reply = new List<byte> { 0x81 };
        reply.AddRange(info.cMAC);
        reply.Add((byte)info.iIpMode);
        foreach (var address in new[] { info.sIpAddr, info.sSubnet, info.sGateway, info.sDNS })
            reply.AddRange(IPAddress.Parse(address).GetAddressBytes());
        foreach (var port in new[] { info.iWebPort, info.iTelnetPort })
            reply.AddRange(new[] { (byte)(port >> 8), (byte)port });
        foreach (var text in new[] { info.sProductID, info.sProductName, info.sSN, info.sFirmwareVer,
                                     info.sHardwareVer, info.sDescription, info.sVendorID, info.sProtocolVer })
        {
            var bytes = Encoding.Latin1.GetBytes(text);
            reply.Add((byte)bytes.Length);
            reply.AddRange(bytes);
        }
        return reply.ToArray();
    }

    private void Print(string line) => Printed?.Invoke(line);

    public static int Main(string[] args)
    {
        if (args.Length < 2 || !int.TryParse(args[0], out int listen) || !int.TryParse(args[1], out int reply))
        {
            Console.Error.WriteLine("Usage: DiscoveryUnit <listen port> <reply port> [field=value ...]");
            return 2;
        }
        var fields = args.Skip(2).Select(a => a.Split('=', 2)).ToDictionary(a => a[0], a => a.Length > 1 ? a[1] : "");
        string Field(string name, string fallback) => fields.TryGetValue(name, out var value) ? value : fallback;
        var info = new DiscoveryInfo
        {
            cMAC = Field("mac", "02:00:00:00:40:38").Split(':', '-').Select(h => Convert.ToByte(h, 16)).ToArray(),
            iIpMode = int.Parse(Field("mode", "0")),
            sIpAddr = Field("ip", "127.0.0.1"),
            sSubnet = Field("subnet", "255.0.0.0"),
            sGateway = Field("gateway", "0.0.0.0"),
            sDNS = Field("dns", "0.0.0.0"),
            iWebPort = int.Parse(Field("web", "80")),
            iTelnetPort = int.Parse(Field("telnet", "23")),
            sProductID = Field("product", "4038"),
            sProductName = Field("name", "Video Wall"),
            sSN = Field("sn", "SN0001"),
            sFirmwareVer = Field("fw", "1.0.0"),
            sHardwareVer = Field("hw", "1.0"),
            sDescription = Field("description", "video wall unit"),
            sVendorID = Field("vendor", "0001"),
            sProtocolVer = Field("protocol", "1"),
        };
        using var unit = new DiscoveryUnit(listen, reply, info);
        unit.Printed += Console.WriteLine;
        Console.WriteLine($"unit {BitConverter.ToString(info.cMAC)} ip {info.sIpAddr} listening on {listen}, replying to {reply}");
        unit.Run();
        return 0;
    }
}
