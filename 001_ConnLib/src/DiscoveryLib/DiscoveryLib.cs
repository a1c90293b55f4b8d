/*
 * Discovers devices over UDP. Each Discovery pairs a receiver bound to a listen port with a sender
 * aimed at an address and send port. Received text is turned back into bytes, parsed by
 * DiscoveryCtrl.ParseResponse and raised as DiscoveryChanged with a filled DiscoveryInfo, while
 * socket errors surface as ErrorOccurred. Two subclasses change the endpoints, the discovery
 * request body or the flags given to the UDP objects. DiscoveryEx owns one of each, connects them
 * in Initialize, merges their events and routes requests by request type and UDP_MODE bit flags.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using ConnLib;
using ConnLib.Log;
using Param = ConnLib.Param;

#region Discovery Process

namespace DiscoveryLib {
    #region Discovery Class

    /// <summary>
    /// 일반(UDP Directed Broadcast) Discovery Library
    /// </summary>
    public class Discovery {
        /// <summary>
        /// Receives device responses; its ReceiverHandler is the only path into OnResponseReceived.
        /// </summary>
        protected UdpServer m_oServer;
        /// <summary>
        /// Sends requests; only its error handler is hooked, so replies are expected on the server
        /// side.
        /// </summary>
        protected UdpCtrl m_oClient;

        /// <summary>
        /// Defaults for the parameterless constructor; Connect reads these three fields, so they
        /// must be set before Connect runs.
        /// </summary>
        protected int m_nListenPort = DiscoveryCtrl.LISTEN_PORT;
        protected string m_strHostAddr = DiscoveryCtrl.BROADCAST_ADDRESS;
        protected int m_nSendPort = DiscoveryCtrl.SEND_PORT;

        public Discovery() { Initialize(); }
        /// <summary>
        /// The fields are assigned before Initialize runs, which keeps a subclass Initialize
        /// override free to read them.
        /// </summary>
        public Discovery(int listen, string address, int send) {
            this.m_nListenPort = listen;
            this.m_strHostAddr = address;
            this.m_nSendPort = send;
            Initialize(); 
        }

        /// <summary>
        /// Virtual so a subclass can build the UDP objects with other flags; Discovery_Multicast
        /// passes true where this passes false.
        /// </summary>
        protected virtual void Initialize() {
            m_oServer = new UdpServer(false);
            m_oServer.ReceiverHandler += this.OnResponseReceived;
            m_oServer.ErrorHandler += this.OnErrorOccurred;

            m_oClient = new UdpCtrl(false, true);
            m_oClient.ErrorHandler += this.OnErrorOccurred;
        }

        /// <summary>
        /// Both sides use m_strHostAddr but different ports; a side already reporting IsConnected
        /// is skipped, so repeated calls do not reconnect it.
        /// </summary>
        public virtual void Connect() {
            if (m_oServer != null && !m_oServer.IsConnected) {
                m_oServer.Connect(m_strHostAddr, m_nListenPort);
            }
            if (m_oClient != null && !m_oClient.IsConnected) {
                m_oClient.Connect(m_strHostAddr, m_nSendPort);
            }
        }

        public virtual void Disconnect() {
            if (m_oServer != null) { m_oServer.Disconnect(); }
            if (m_oClient != null) { m_oClient.Disconnect(); }
        }

        /// <summary>
        /// After this both references are null, so Connect and SendRequest become no-ops through
        /// their null checks.
        /// </summary>
        public virtual void Dispose() {
            if (m_oServer != null) {
                m_oServer.Disconnect();
                m_oServer.ReceiverHandler -= this.OnResponseReceived;
                m_oServer.ErrorHandler -= this.OnErrorOccurred;
                m_oServer = null;
            }
            if (m_oClient != null) {
                m_oClient.Disconnect();
                m_oClient.ErrorHandler -= this.OnErrorOccurred;
                m_oClient = null;
            }
        }

        public event DiscoveryHandler DiscoveryChanged;
        /// <summary>
        /// Info is logged whether or not parsing succeeds, but subscribers are notified only when
        /// ParseMessage returns true.
        /// </summary>
        protected virtual void OnResponseReceived(Object sender, String message) {
            DiscoveryInfo info = new DiscoveryInfo();
            // Uses the same code page that SendRequest uses to turn bytes into text, so the
            // byte-to-character conversion is reversed consistently.
            byte[] buffer = System.Text.Encoding.GetEncoding(UdpBase.ANSI_CODEPAGE).GetBytes(message);

            if (ParseMessage(buffer, ref info)) {
                if (DiscoveryChanged != null) { DiscoveryChanged(this, info); }
            }
            PrintLog.Log("Info = {0}", info.ToString());
        }

        public event MessageHandler ErrorOccurred;
        protected virtual void OnErrorOccurred(Object sender, String strMessage) {
            if (ErrorOccurred != null) { ErrorOccurred(this, strMessage); }
        }

        /// <summary>
        /// Virtual hook for a different response layout; the base version delegates to
        /// DiscoveryCtrl.ParseResponse, which fills info by reference.
        /// </summary>
        protected virtual bool ParseMessage(byte[] buffer, ref DiscoveryInfo info) {
            return DiscoveryCtrl.ParseResponse(buffer, ref info);
        }

        /// <summary>
        /// The request is dropped without any error when the client is null or not connected.
        /// </summary>
        public virtual void SendRequest(byte[] buffer) {
            if (m_oClient != null && m_oClient.IsConnected) {
                // UdpCtrl.Send takes a string, so the bytes are carried as ANSI text and reversed
                // on receipt.
                string request = System.Text.Encoding.GetEncoding(UdpBase.ANSI_CODEPAGE).GetString(buffer);
                m_oClient.Send(request, -1);
            }
        }

        public virtual void DiscoveryRequest() {
            SendRequest(DiscoveryCtrl.DiscoveryRequest());
        }
        public virtual void SaveRequest(byte[] mac, DiscoveryInfo info) {
            SendRequest(DiscoveryCtrl.SaveRequest(mac, info));
        }
        public virtual void RebootRequest(byte[] mac) {
            SendRequest(DiscoveryCtrl.RebootRequest(mac));
        }
    }

    /// <summary>
    /// U330 전용 Discovery Library
    /// </summary>
    public class Discovery_U330 : Discovery {
        /// <summary>
        /// Only the endpoints and the discovery request differ; save and reboot still use the base
        /// request builders.
        /// </summary>
        public Discovery_U330() : base(DiscoveryCtrl.LISTEN_PORT_U330, DiscoveryCtrl.MULTICAST_ADDRESS_U330, DiscoveryCtrl.SEND_PORT_U330) {
        }

        public override void DiscoveryRequest() {
            SendRequest(DiscoveryCtrl.DiscoveryRequest_U330());
        }
    }

    /// <summary>
    /// Multicast Discovery Library
    /// </summary>
    public class Discovery_Multicast : Discovery {
        public Discovery_Multicast() : base(DiscoveryCtrl.LISTEN_PORT, DiscoveryCtrl.MULTICAST_ADDRESS, DiscoveryCtrl.SEND_PORT) {
        }

        /// <summary>
        /// Same wiring as the base version, with true as the first argument to both UDP
        /// constructors.
        /// </summary>
        protected override void Initialize() {
            m_oServer = new UdpServer(true);
            m_oServer.ReceiverHandler += OnResponseReceived;
            m_oServer.ErrorHandler += this.OnErrorOccurred;

            m_oClient = new UdpCtrl(true, true);
            m_oClient.ErrorHandler += this.OnErrorOccurred;
        }
    }

    #endregion // Discovery Class

    /// <summary>
    /// Facade over three channels that forwards their events under one pair of events and spreads
    /// each request to the channels its mode selects.
    /// </summary>
    public class DiscoveryEx {
        private Discovery m_oMain;
        private Discovery_U330 m_oU330;
        private Discovery_Multicast m_oMulticast;
        private bool m_bInitialized = false;

        public void Initialize() {
            // Repeated calls do nothing until Dispose clears the flag.
            if (m_bInitialized) { return; }

            m_oMain = new Discovery();
            m_oMain.DiscoveryChanged += this.OnDiscoveryChanged;
            m_oMain.ErrorOccurred += this.OnErrorOccurred;
            // Each channel is connected right after its handlers are attached, so responses that
            // arrive after connecting reach the facade.
            m_oMain.Connect();

            m_oU330 = new Discovery_U330();
            m_oU330.DiscoveryChanged += this.OnDiscoveryChanged;
            m_oU330.ErrorOccurred += this.OnErrorOccurred;
            m_oU330.Connect();

            m_oMulticast = new Discovery_Multicast();
            m_oMulticast.DiscoveryChanged += this.OnDiscoveryChanged;
            m_oMulticast.ErrorOccurred += this.OnErrorOccurred;
            m_oMulticast.Connect();

            m_bInitialized = true;
        }

        /// <summary>
        /// Each child is unhooked, disposed and nulled; clearing the flag lets Initialize build
        /// fresh channels later.
        /// </summary>
        public void Dispose() {
            if (m_oMain != null) {
                m_oMain.DiscoveryChanged -= this.OnDiscoveryChanged;
                m_oMain.ErrorOccurred -= this.OnErrorOccurred;
                m_oMain.Dispose();
                m_oMain = null;
            }

            if (m_oU330 != null) {
                m_oU330.DiscoveryChanged -= this.OnDiscoveryChanged;
                m_oU330.ErrorOccurred -= this.OnErrorOccurred;
                m_oU330.Dispose();
                m_oU330 = null;
            }

            if (m_oMulticast != null) {
                m_oMulticast.ErrorOccurred -= this.OnErrorOccurred;
                m_oMulticast.Dispose();
                m_oMulticast = null;
            }

            m_bInitialized = false;
        }

        public event DiscoveryHandler DiscoveryChanged;
        private void OnDiscoveryChanged(Object sender, DiscoveryInfo info) {
            // Forwards the child Discovery as sender, so subscribers can tell which channel
            // answered.
            if (DiscoveryChanged != null) { DiscoveryChanged(sender, info); }
        }

        public event MessageHandler ErrorOccurred;
        private void OnErrorOccurred(Object sender, String strMessage) {
            if (ErrorOccurred != null) { ErrorOccurred(sender, strMessage); }
        }

        // for backward compatiable
        public void SendRequest(byte request, params object[] args) {
            // For a discovery request, args[0] is used only when its runtime type is exactly
            // UDP_MODE; otherwise DEFAULT applies. BROADCAST sends both the main and U330
            // requests, and MULTICAST sends through the multicast channel, so a mode with both
            // bits sends three requests.
            if (request.Equals(DiscoveryCtrl.DISCOVERY_REQUEST)) {
                var mode = Param.UDP_MODE.DEFAULT;
                if (args.Count() > 0 && args[0] != null && args[0].GetType() == typeof(Param.UDP_MODE)) {
                    mode = (Param.UDP_MODE)args[0];
                }
                if ((mode & Param.UDP_MODE.BROADCAST) != 0) {
                    if (m_oMain != null) { m_oMain.DiscoveryRequest(); }
                    if (m_oU330 != null) { m_oU330.DiscoveryRequest(); }
                }
                if ((mode & Param.UDP_MODE.MULTICAST) != 0 && m_oMulticast != null) {
                    m_oMulticast.DiscoveryRequest();
                }
            }
            else if(request.Equals(DiscoveryCtrl.SAVE_REQUEST)) {
                // Save needs a byte[] MAC and a DiscoveryInfo, in that order; a missing or wrongly
                // typed argument returns without sending, and only the multicast channel sends it.
                if (args.Count() < 2) { return; }
                var mac = args[0] as byte[];
                if (mac == null) { return; }
                var info = args[1] as DiscoveryInfo;
                if (info == null) { return; }
                if (m_oMulticast != null) { m_oMulticast.SaveRequest(mac, info); }
            }
            else if (request.Equals(DiscoveryCtrl.REBOOT_REQUEST)) {
                // Reboot needs a byte[] MAC first and, like save, goes only through the multicast
                // channel.
                if (args.Count() < 1) { return; }
                var mac = args[0] as byte[];
                if (mac == null) { return; }
                if (m_oMulticast != null) { m_oMulticast.RebootRequest(mac); }
            }
        }
        public void SendRequest(Param.REQUEST_TYPE type, params object[] args) {
            // Maps the enum to its byte code and reuses the byte overload; unlisted types return.
            // Example: SAVE with (mac, info) becomes SAVE_REQUEST and reaches the multicast
            // SaveRequest.
            var request = default(byte);
            switch(type) {
                case Param.REQUEST_TYPE.DISCOVERY: request = DiscoveryCtrl.DISCOVERY_REQUEST; break;
                case Param.REQUEST_TYPE.SAVE: request = DiscoveryCtrl.SAVE_REQUEST; break;
                case Param.REQUEST_TYPE.REBOOT: request = DiscoveryCtrl.REBOOT_REQUEST; break;
                default: return;
            }
            SendRequest(request, args);
        }
        public void SendRequest(Param.UDP_MODE mode, byte[] request) {
            // Sends prebuilt bytes as they are. BROADCAST uses only the main channel, not U330,
            // and a mode with both bits sends the same bytes twice.
            if ((mode & Param.UDP_MODE.BROADCAST) != 0 && m_oMain != null) {
                m_oMain.SendRequest(request);
            }
            if ((mode & Param.UDP_MODE.MULTICAST) != 0 && m_oMulticast != null) {
                m_oMulticast.SendRequest(request);
            }
        }
    }

    #region DiscoveryInfo Class

    /// <summary>
    /// Holds one device's settings; ParseResponse fills it from a response and SaveRequest builds a
    /// request from it.
    /// </summary>
    public class DiscoveryInfo {
        // New fields
        public int iIpMode = 0;
        public int iWebPort = 0;
        public int iTelnetPort = 0;
        // Original fields
        public string sProductID = String.Empty;
        public string sProductName = String.Empty;
        /// <summary>
        /// Preallocated to six bytes, so a new instance never has a null MAC array.
        /// </summary>
        public byte[] cMAC = new byte[6];
        public string sMacAddr = String.Empty;  // 사용상 필요함.
        public string sIpAddr = String.Empty;
        public string sSubnet = String.Empty;
        public string sGateway = String.Empty;
        public string sDNS = String.Empty;
        public string sSN = String.Empty;
        public string sFirmwareVer = String.Empty;
        public string sHardwareVer = String.Empty;
        public string sDescription = String.Empty;
        public string sVendorID = String.Empty;
        public string sProtocolVer = String.Empty;

        /// <summary>
        /// Uses reflection over public fields and readable properties and emits one "[name,value]"
        /// pair per member, joined by a comma and newline. For example, a fresh instance starts
        /// with "[iIpMode,0]". Arrays such as cMAC print their type name, not their bytes.
        /// </summary>
        public override String ToString() {
            Type type = this.GetType();
            var fields = type.GetFields();
            var properties = type.GetProperties();
            var values = new Dictionary<string, object>();
            Array.ForEach<FieldInfo>(fields, (field) => values.Add(field.Name, field.GetValue(this)));
            Array.ForEach<PropertyInfo>(properties, (property) => {
                if(property.CanRead) values.Add(property.Name, property.GetValue(this, null)); }
            );
            
            return String.Join(","+System.Environment.NewLine, 
                values.Select(kv=>"["+kv.Key+","+kv.Value+"]").ToArray()
            );
        }
    }

    #endregion // DiscoveryInfo Class
}
#endregion // Discovery Process
