/*
 * Runs Discovery against a simulated unit on loopback. Two free UDP ports are crossed: Discovery
 * listens on one and sends to the other, and DiscoveryUnit is given the same pair. Replies land in
 * found and the unit's printed lines in printed, so each test can wait on either.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using DiscoveryLib;
using Xunit;

namespace ConnLib.Tests
{
    public class DiscoveryTests : IDisposable
    {
        /// <summary>
        /// This MAC is the one the unit answers with; as text it reads 02:00:00:AB:40:38.
        /// </summary>
        static readonly byte[] Mac = { 0x02, 0x00, 0x00, 0xAB, 0x40, 0x38 };
        readonly DiscoveryUnit unit;
        readonly Discovery discovery;
        /// <summary>
        /// A blocking collection lets the test thread wait, with a timeout, for a reply added by
        /// the event handler.
        /// </summary>
        readonly BlockingCollection<DiscoveryInfo> found = new BlockingCollection<DiscoveryInfo>();
        readonly Events printed = new Events();

        public DiscoveryTests()
        {
            int listen = Ports.FreeUdp(), send = Ports.FreeUdp();
            unit = new DiscoveryUnit(send, listen, NewInfo());
            unit.Printed += printed.Add;
            // A background thread does not keep the test process alive if the unit's loop never
            // returns.
            new Thread(unit.Run) { IsBackground = true }.Start();

            discovery = new Discovery(listen, "127.0.0.1", send);
            discovery.DiscoveryChanged += (sender, info) => found.Add(info);
            discovery.Connect();
        }

        public void Dispose()
        {
            discovery.Dispose();
            unit.Dispose();
        }

        /// <summary>
        /// Each call returns a new object, so one test's changes cannot leak into another's data.
        /// </summary>
        static DiscoveryInfo NewInfo() => new DiscoveryInfo
        {
            cMAC = Mac, iIpMode = 0, sIpAddr = "127.0.0.1", sSubnet = "255.0.0.0", sGateway = "0.0.0.0", sDNS = "0.0.0.0",
            iWebPort = 8080, iTelnetPort = 23, sProductID = "4038", sProductName = "Wall", sSN = "SN42",
            sFirmwareVer = "2.1", sHardwareVer = "B", sDescription = "lobby wall", sVendorID = "V7", sProtocolVer = "3",
        };

        DiscoveryInfo Discover()
        {
            // Earlier replies are drained first, so the reply taken answers this request. After a
            // save, this keeps the pre-save reply from being read back.
            while (found.TryTake(out _)) { }
            discovery.DiscoveryRequest();
            Assert.True(found.TryTake(out var info, 5000), "no discovery reply");
            return info;
        }

        [Fact]
        public void DiscoveryRequestFindsTheUnitWithAllItsFields()
        {
            var info = Discover();

            Assert.Equal(Mac, info.cMAC);
            Assert.Equal("02:00:00:AB:40:38", info.sMacAddr);
            Assert.Equal("127.0.0.1", info.sIpAddr);
            Assert.Equal("255.0.0.0", info.sSubnet);
            Assert.Equal(8080, info.iWebPort);
            Assert.Equal(23, info.iTelnetPort);
            Assert.Equal("4038", info.sProductID);
            Assert.Equal("lobby wall", info.sDescription);
            Assert.Equal("3", info.sProtocolVer);
            Assert.Contains("[sMacAddr,02:00:00:AB:40:38]", info.ToString());
        }

        [Fact]
        public void SaveRequestChangesWhatTheNextDiscoveryReturns()
        {
            var info = Discover();
            info.iIpMode = 1;
            info.sIpAddr = "127.0.0.9";
            info.sGateway = "127.0.0.254";

            discovery.SaveRequest(info.cMAC, info);
            // The test waits until the unit reports the save, so the next discovery reflects it.
            Assert.NotNull(printed.WaitFor(line => line.StartsWith("saved")));

            var saved = Discover();
            Assert.Equal(1, saved.iIpMode);
            Assert.Equal("127.0.0.9", saved.sIpAddr);
            Assert.Equal("127.0.0.254", saved.sGateway);
            // SaveRequest packs all four addresses from info, so the untouched subnet is sent back
            // unchanged.
            Assert.Equal("255.0.0.0", saved.sSubnet);
        }

        [Fact]
        public void RebootRequestReachesTheUnitWithThatMac()
        {
            discovery.RebootRequest(Mac);

            Assert.Equal("reboot", printed.WaitFor(line => true));
        }

        [Fact]
        public void ParseResponseRejectsAnythingButAWholeReply()
        {
            byte[] reply = DiscoveryUnit.Reply(NewInfo());
            byte[] Concat(byte[] head, string tail) => [.. head, .. Encoding.Latin1.GetBytes(tail)];
            bool Parse(byte[] buffer) { var info = new DiscoveryInfo(); return DiscoveryCtrl.ParseResponse(buffer, ref info); }

            Assert.True(Parse(reply));
            Assert.True(Parse(Concat(reply, "\r\n")));

            Assert.False(Parse(new byte[0]));
            Assert.False(Parse(reply[..20]));
            Assert.False(Parse(reply[..^1]));
            // This drops "3", its length byte and the "7" of "V7", then adds CR LF. "V7" then
            // reads as "V\r", and the "\n" becomes a length byte of 10 that runs past the end.
            Assert.False(Parse(Concat(reply[..^3], "\r\n")));
            Assert.False(Parse(Concat(reply, "x")));
            Assert.False(Parse(DiscoveryCtrl.DiscoveryRequest()));
            // A save request is 24 bytes, shorter than the 28 fixed bytes of a reply.
            Assert.False(Parse(DiscoveryCtrl.SaveRequest(Mac, NewInfo())));
            Assert.False(Parse([DiscoveryCtrl.SAVE_REQUEST, .. reply[1..]]));
            // This fails on its first byte, which is 'N' rather than the reply type.
            Assert.False(Parse(Encoding.Latin1.GetBytes("NOTIFY * HTTP/1.1\r\nHOST: 127.0.0.1:1900\r\n\r\n")));
        }
    }
}
