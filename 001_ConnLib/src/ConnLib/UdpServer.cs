/*
 * UDP receiver that binds a shared, reusable socket to the given port on all local addresses and
 * runs only the receive thread. The ip argument is used only as the multicast group to join.
 * Because Initialize starts no send thread, commands queued with Send are never sent by this
 * class.
 */
using System;
using System.Net;
using System.Threading;
using System.Net.Sockets;

using ConnLib.Log;

namespace ConnLib
{
	public class UdpServer : UdpCtrl
	{
		#region De/Constructor
		public UdpServer(bool multicast = false)
			: base(multicast, true)
		{ }
		#endregion

		#region Public Method
		public override void Connect(string ip, int port)
		{
			// ip must not be empty even when multicast is off and the value is not otherwise used.
			if (string.IsNullOrEmpty(ip))
				return;

			try
			{
				// release resource
				Disconnect();

				// start server
				ipRemoteEndPoint = new IPEndPoint(IPAddress.Any, port);

				udpClient = new UdpClient();
				// Both settings must come before Bind so that several sockets can share the port.
				udpClient.ExclusiveAddressUse = false;
				udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				// ipRemoteEndPoint serves as the bind endpoint here, and Receive then overwrites
				// it with each datagram's source.
				udpClient.Client.Bind(ipRemoteEndPoint);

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
		#endregion

		#region Protected Method
		protected override void Initialize()
		{
			// receive
			if (m_threadReceive == null)
			{
				m_isReceiving = true;
				m_threadReceive = new Thread(new ThreadStart(Receive));
				m_threadReceive.Start();
			}
		}
		#endregion
	}
}
