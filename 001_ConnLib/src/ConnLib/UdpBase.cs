/*
 * UDP controller that sends to one remote endpoint and polls for incoming datagrams, with no reply
 * pacing. The send loop pops a command every 10 ms and sends it as Latin-1 bytes plus
 * Environment.NewLine. The receive loop raises each datagram as one message. ipRemoteEndPoint is
 * shared by both loops: Receive overwrites it with each datagram's source, so later sends go to
 * the most recent sender, which is also the sender of the message. Static helpers list the local
 * IPv4 addresses.
 */
using System;
using System.Net;
using System.Threading;
using System.Net.Sockets;
using System.Text;

using ConnLib.Log;

namespace ConnLib
{
	public class UdpBase : Controller
	{
		#region Field
		/// <summary>
		/// Controller
		/// </summary>
		protected UdpClient udpClient;
		protected IPEndPoint ipRemoteEndPoint;
		#endregion

		#region Field - Common
		/// <summary>
		/// Default code page
		/// </summary>
		public static readonly int ANSI_CODEPAGE = 28591; // iso-8859-1, Latin-1, ISO Latin-1
		#endregion

		#region Property
		/// <summary>
		/// Returns an empty string until Connect has set the endpoint.
		/// </summary>
		public string RemoteIpAddress
		{
			get
			{
				if (ipRemoteEndPoint == null)
					return string.Empty;

				return ipRemoteEndPoint.Address.ToString();
			}
		}
		#endregion

		#region Public Method
		/// <summary>
		/// ip must be an IP literal. IPAddress.Parse throws on host names, and the error is
		/// reported and cleaned up through Disconnect. The client is created unbound.
		/// </summary>
		public override void Connect(string ip, int port)
		{
			if (string.IsNullOrEmpty(ip))
				return;

			try
			{
				// release resource
				Disconnect();

				// convert type
				IPAddress ipAddress = IPAddress.Parse(ip);
				PrintLog.Log("HostIP = {0}", ipAddress);
				ipRemoteEndPoint = new IPEndPoint(ipAddress, port);

				// create and start client
				udpClient = new UdpClient();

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
		/// Needs an existing udpClient, so call it only after Connect. Parse and join errors are
		/// not caught here.
		/// </summary>
		public void JoinMulticast(string strJoinAddr)
		{
			IPAddress ipAddress = IPAddress.Parse(strJoinAddr);
			udpClient.JoinMulticastGroup(ipAddress);
		}

		public void DropMulticast(string strDropAddr)
		{
			IPAddress ipAddress = IPAddress.Parse(strDropAddr);
			udpClient.DropMulticastGroup(ipAddress);
		}

		public override void Disconnect()
		{
			// release resource
			Release();

			if (udpClient != null)
			{
				udpClient.Close();
				udpClient = null;
				ChangeConnection(false);
			}
		}

		// In order to optimize with performance
		protected override void Receive()
		{
			try
			{
				while (m_isReceiving)
				{
					// Checking Available keeps Receive from blocking, so a cleared m_isReceiving
					// is seen within about 10 ms.
					if (0 < udpClient.Available)
					{
						// Latin-1 maps each byte 0 to 255 to the character with the same code, so
						// 0x48 0x69 becomes "Hi" and no byte is lost. Each datagram is raised
						// directly and not through the line buffer, so it needs no terminator.
						var strReceived = Encoding.GetEncoding(ANSI_CODEPAGE).GetString(udpClient.Receive(ref ipRemoteEndPoint));
						ShowMessage(ipRemoteEndPoint, strReceived);
					}

					Thread.Sleep(10);
				}
			}
			catch (Exception e)
			{
				PrintLog.Log("[CommandDeliver] Exception = {0}", e.Message);
				ShowError(e.Message);
			}
		}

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
						udpClient.Send(byteData, byteData.Length, ipRemoteEndPoint);
					}

					Thread.Sleep(10);
				}
			}
			catch (Exception e)
			{
				PrintLog.Log("[CommandDeliver] Exception = {0}", e.Message);
				ShowError(e.Message);
			}
		}
		#endregion

		#region Protected Method
		/// <summary>
		/// Get all Ipv4 from NIC
		/// </summary>
		/// <returns></returns>
		public static IPEndPoint[] GetLocalEndPoints()
		{
			// The address order is reversed and only IPv4 entries are kept. Port 0 lets the system
			// choose a port when a socket binds. Example: five addresses with two IPv4 ones give
			// an array of two.
			IPAddress[] ipAddresses = Dns.GetHostEntry(Dns.GetHostName()).AddressList;

			// force tbsh79 driver report first to avoid app block
			Array.Reverse(ipAddresses);

			int count = 0;
			IPEndPoint[] endPoints = new IPEndPoint[ipAddresses.Length];
			foreach (var ip in ipAddresses)
			{
				if (AddressFamily.InterNetwork == ip.AddressFamily)
				{
					endPoints[count] = new IPEndPoint(ip, 0);
					++count;
				}
			}
			Array.Resize(ref endPoints, count);

			return endPoints;
		}

		/// <summary>
		/// Returns the first IPv4 address, or the first address of any family. An empty address
		/// list throws at index 0.
		/// </summary>
		public static IPAddress GetLocalAddress(string host)
		{
			IPHostEntry ipHostEntry = Dns.GetHostEntry(host);
			IPAddress ipAddress = ipHostEntry.AddressList[0];
			foreach (IPAddress ip in ipHostEntry.AddressList)
			{
				if (AddressFamily.InterNetwork == ip.AddressFamily)
				{
					ipAddress = ip;
					break;
				}
			}

			return ipAddress;
		}
		#endregion
	}
}
