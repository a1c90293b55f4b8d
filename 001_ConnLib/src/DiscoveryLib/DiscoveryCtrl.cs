using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ConnLib;

namespace DiscoveryLib {
    /// <summary>
    /// Addresses, ports and datagrams of the discovery protocol.
    /// <para>Every datagram starts with its type byte. An address is 4 bytes in network order
    /// (0.0.0.0 when empty), a port 2 bytes high byte first, a text one length byte followed by
    /// that many Latin-1 bytes.</para>
    /// <para>Discovery request: 0x01 (U330: 0x04).</para>
    /// <para>Save request: 0x02, target MAC (6), IP mode (1), IP, subnet, gateway, DNS.</para>
    /// <para>Reboot request: 0x03, target MAC (6).</para>
    /// <para>Reply: 0x81, MAC (6), IP mode (1), IP, subnet, gateway, DNS, web port, telnet port,
    /// then the texts product id, product name, serial number, firmware version, hardware version,
    /// description, vendor id, protocol version.</para>
    /// <para>The transport may append a line ending to a datagram; CR and LF after the last field
    /// are ignored.</para>
    /// </summary>
    public static class DiscoveryCtrl {
        public const string BROADCAST_ADDRESS = "255.255.255.255";
        public const string MULTICAST_ADDRESS = "239.255.40.100";
        public const string MULTICAST_ADDRESS_U330 = "239.255.40.102";
        public const int SEND_PORT = 40100;
        public const int LISTEN_PORT = 40101;
        public const int SEND_PORT_U330 = 40102;
        public const int LISTEN_PORT_U330 = 40103;

        public const byte DISCOVERY_REQUEST = 0x01;
        public const byte SAVE_REQUEST = 0x02;
        public const byte REBOOT_REQUEST = 0x03;
        private const byte DISCOVERY_REQUEST_U330 = 0x04;
        private const byte DISCOVERY_RESPONSE = 0x81;
        private const int TEXT_OFFSET = 28;

        private static readonly Encoding Latin1 = Encoding.GetEncoding(UdpBase.ANSI_CODEPAGE);

        public static byte[] DiscoveryRequest() {
            return new byte[] { DISCOVERY_REQUEST };
        }

        public static byte[] DiscoveryRequest_U330() {
            return new byte[] { DISCOVERY_REQUEST_U330 };
        }

        public static byte[] SaveRequest(byte[] mac, DiscoveryInfo info) {
            var buffer = new List<byte> { SAVE_REQUEST };
            buffer.AddRange(mac);
            buffer.Add((byte)info.iIpMode);
            foreach (var address in new[] { info.sIpAddr, info.sSubnet, info.sGateway, info.sDNS }) {
                IPAddress ip;
                bool isIPv4 = IPAddress.TryParse(address, out ip) && ip.AddressFamily == AddressFamily.InterNetwork;
                buffer.AddRange(isIPv4 ? ip.GetAddressBytes() : new byte[4]);
            }
            return buffer.ToArray();
        }

        public static byte[] RebootRequest(byte[] mac) {
            var buffer = new List<byte> { REBOOT_REQUEST };
            buffer.AddRange(mac);
            return buffer.ToArray();
        }

        /// <summary>
        /// Fills info from a reply; false for anything else, such as a request or a short or
        /// truncated reply.
        /// </summary>
        public static bool ParseResponse(byte[] buffer, ref DiscoveryInfo info) {
            if (buffer == null || buffer.Length < TEXT_OFFSET || buffer[0] != DISCOVERY_RESPONSE) { return false; }

            info.cMAC = new byte[6];
            Array.Copy(buffer, 1, info.cMAC, 0, 6);
            info.sMacAddr = BitConverter.ToString(info.cMAC).Replace('-', ':');
            info.iIpMode = buffer[7];
            info.sIpAddr = ToAddress(buffer, 8);
            info.sSubnet = ToAddress(buffer, 12);
            info.sGateway = ToAddress(buffer, 16);
            info.sDNS = ToAddress(buffer, 20);
            info.iWebPort = (buffer[24] << 8) | buffer[25];
            info.iTelnetPort = (buffer[26] << 8) | buffer[27];

            var texts = new string[8];
            int offset = TEXT_OFFSET;
            for (int k = 0; k < texts.Length; k++) {
                if (offset >= buffer.Length || offset + 1 + buffer[offset] > buffer.Length) { return false; }
                texts[k] = Latin1.GetString(buffer, offset + 1, buffer[offset]);
                offset += 1 + buffer[offset];
            }
            for (; offset < buffer.Length; offset++) {
                if (buffer[offset] != '\r' && buffer[offset] != '\n') { return false; }
            }

            info.sProductID = texts[0];
            info.sProductName = texts[1];
            info.sSN = texts[2];
            info.sFirmwareVer = texts[3];
            info.sHardwareVer = texts[4];
            info.sDescription = texts[5];
            info.sVendorID = texts[6];
            info.sProtocolVer = texts[7];
            return true;
        }

        private static string ToAddress(byte[] buffer, int offset) {
            return string.Join(".", buffer[offset], buffer[offset + 1], buffer[offset + 2], buffer[offset + 3]);
        }
    }
}
