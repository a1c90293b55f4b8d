using System;
using System.Net;
using System.Threading;
using System.Net.Sockets;
using System.Text;

using ConnLib.Log;

namespace ConnLib
{
	/// <summary>
	/// UDP sender that can send each datagram once from every local IPv4 address, for broadcast or
	/// multicast.
	/// </summary>
	public class UdpCtrl : UdpBase
	{
		#region Field
		/// <summary>
		/// IP Scanner
		/// </summary>
		protected IPEndPoint[] ipLocalEndPoints;
		#endregion

		#region Property
		/// <summary>
		/// For multicast
		/// </summary>
		public bool IsMulticast
		{
			get;
			protected set;
		}

		/// <summary>
		/// For scenario: 
		/// Bind APP with all Ipv4 in the NIC to avoid block. 
		/// In this way, user can choice anyone of external interfaces to redirect into APP.
		/// </summary>
		public bool IsScanIPs
		{
			get;
			protected set;
		}
		#endregion

		#region De/Constructor
		/// <summary>
		/// Scanning is on by default, so each send goes out on every IPv4 interface.
		/// </summary>
		public UdpCtrl(bool multicast = false, bool scan = true)
		{
			IsMulticast = multicast;
			IsScanIPs = scan;
		}
		#endregion

		#region Public Method
		public override void Connect(string ip, int port)
		{
			if (string.IsNullOrEmpty(ip))
				return;

			try
			{
				// release resource
				Disconnect();

				// convert type
				ipRemoteEndPoint = new IPEndPoint(IPAddress.Parse(ip), port);

				// start client
				udpClient = new UdpClient();

				// Local addresses are read once per Connect. Interfaces added later are not used
				// until reconnecting.
				if (IsScanIPs)
				{
					ipLocalEndPoints = GetLocalEndPoints();
				}

				// for multicast
				if (IsMulticast)
				{
					JoinMulticast(ip);
				}

				Initialize();
				ChangeConnection(true);
			}
			catch (Exception e)
			{
				PrintLog.Log("[CommandDeliver] Exception = {0}", e.Message);
				ShowError(e.Message);

				// release resource
				Disconnect();
			}
		}

		/// <summary>
		/// No receive thread is started here, so replies are not read by this class.
		/// </summary>
		protected override void Send()
		{
			try
			{
				while (m_isSending)
				{
					string strCmd = PopCommand();
					if (!string.IsNullOrEmpty(strCmd))
					{
						var byteData = Encoding.GetEncoding(ANSI_CODEPAGE).GetBytes(strCmd + Environment.NewLine);
						Send(byteData);
					}

					Thread.Sleep(100);
				}
			}
			catch (Exception e)
			{
				PrintLog.Log("[CommandDeliver] Exception = {0}", e.Message);
				ShowError(e.Message);
			}
		}
		#endregion

		#region Send
		/// <summary>
		/// send by broadcast
		/// </summary>
		/// <param name="byteData"></param>
		private void Send(byte[] byteData)
		{
			// change local endpoint to bind correct interface
			if (ipLocalEndPoints != null)
			{
				foreach (var localEndPoint in ipLocalEndPoints)
				{
					// A failure on one interface is reported, and the others are still tried.
					try
					{
						SetSocket(localEndPoint);
						udpClient.Send(byteData, byteData.Length, ipRemoteEndPoint);
					}
					catch (Exception e)
					{
						PrintLog.Log("[CommandDeliver] Exception = {0}", e.Message);
						ShowError(e.Message);
					}
				}
			}
			else
			{
				udpClient.Send(byteData, byteData.Length, ipRemoteEndPoint);
			}
		}

		/// <summary>
		/// SetSocket
		/// </summary>
		/// <param name="localEndPoint"></param>
		private void SetSocket(IPEndPoint localEndPoint)
		{
			// Replaces the client's socket on every call. The new one allows broadcast and is
			// bound to one interface; the client holds it before Bind, so it is closed with the
			// client even when Bind fails.
			udpClient.Client.Close();

			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			udpClient.Client = socket;
			socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
			socket.Bind(localEndPoint);

			if (IsMulticast)
			{
				udpClient.JoinMulticastGroup(ipRemoteEndPoint.Address);
			}
		}

		/// <summary>
		/// Starts only a send thread, and skips it if one already exists.
		/// </summary>
		protected override void Initialize()
		{
			// send
			if (m_threadSend == null)
			{
				m_isSending = true;
				m_threadSend = new Thread(new ThreadStart(Send));
				m_threadSend.Start();
			}
		}
		#endregion
	}
}
