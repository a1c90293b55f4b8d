/*
 * Listens for TCP connections on one local IPv4 address and wraps each accepted socket in a
 * TelnetCtrl. The server forwards each child's connection, message and error events through its
 * own Server* events, with the child as the sender. Accepts are chained: each finished accept
 * starts the next, so one accept is pending while the server listens. An error from a child
 * disconnects it and removes it from the list. SendMessage queues the same text on every connected
 * child, and StopListening disconnects all children before it stops the listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

using ConnLib.Log;

namespace ConnLib
{
	public class TelnetServer
	{
		#region Field
		private TcpListener telnetListener;
		private List<TelnetCtrl> telnetClients = new List<TelnetCtrl>();
		#endregion

		#region Property
		public int ClientCounts
		{
			get { return telnetClients.Count; }
		}

		public bool IsListening
		{
			private set;
			get;
		}
		#endregion

		#region Public Method
		/// <summary>
		/// Picks the first IPv4 entry from the host's DNS addresses, or the first entry of any
		/// family if there is none. An IPv6 entry followed by an IPv4 one gives the IPv4 one.
		/// Because the listener is bound to that one address, connections to other local addresses,
		/// such as loopback, are not accepted.
		/// </summary>
		public void StartListening(int nPort = 5124)
		{
			try
			{
				// release resource
				StopListening();

				// find local IP
				string strHostName = Dns.GetHostName();
				PrintLog.Log("HostName = {0}", strHostName);

				IPHostEntry ipHostEntry = Dns.GetHostEntry(strHostName);
				IPAddress ipAddress = ipHostEntry.AddressList[0];
				foreach (IPAddress ip in ipHostEntry.AddressList)
				{
					if (AddressFamily.InterNetwork == ip.AddressFamily)
					{
						ipAddress = ip;
						break;
					}
				}
				PrintLog.Log("HostIP = {0}", ipAddress);

				// start listener
				var endPoint = new IPEndPoint(ipAddress, nPort);
				telnetListener = new TcpListener(endPoint);
				telnetListener.Start();

				// begin listen
				telnetListener.BeginAcceptTcpClient(AcceptCallback, null);
				ChangeListenState(true);

				// print log
				PrintLog.Log("Waiting for client to connect...");
			}
			catch (Exception e)
			{
				PostError(this, e.Message);
			}
		}

		/// <summary>
		/// Runs on a thread pool thread. When the listener is stopped, the pending accept
		/// completes, EndAcceptTcpClient throws, and the exception is posted as an error.
		/// </summary>
		private void AcceptCallback(IAsyncResult iar)
		{
			try
			{
				TcpClient tcpClient = telnetListener.EndAcceptTcpClient(iar);
				ConnectClient(tcpClient);

				// continue listen
				telnetListener.BeginAcceptTcpClient(AcceptCallback, null);
			}
			catch (Exception e)
			{
				PostError(this, e.Message);
			}
		}

		private void ConnectClient(TcpClient client)
		{
			if (!client.Connected)
				return;

			// Handlers are attached and the child listed before Connect, so the first connect event
			// reaches the server and a failed Connect removes the child again.
			var child = new TelnetCtrl();
			child.ConnectionHandler += new StateHandler(ClientConnectHandler);
			child.ReceiverHandler += new MessageHandler(ClientReceiverHandler);
			child.ErrorHandler += new MessageHandler(ClientErrorHandler);
			// The list is changed from accept callbacks and from client error handlers, so it is
			// locked.
			lock (telnetClients)
			{
				telnetClients.Add(child);
			}
			child.Connect(client);
		}

		/// <summary>
		/// Handlers are removed only after Disconnect, so the child's disconnect event still
		/// reaches the server as a "disconnect" message.
		/// </summary>
		private void DisconnectClient(TelnetCtrl child)
		{
			if (child == null)
				return;

			child.Disconnect();
			child.ConnectionHandler -= new StateHandler(ClientConnectHandler);
			child.ReceiverHandler -= new MessageHandler(ClientReceiverHandler);
			child.ErrorHandler -= new MessageHandler(ClientErrorHandler);
			lock (telnetClients)
			{
				telnetClients.Remove(child);
			}
		}

		private void ClientConnectHandler(object sender, bool isConnected)
		{
			PrintLog.Log("Connected = {0}", isConnected);

			// Connection changes are forwarded as the text "connect" or "disconnect" through the
			// message event.
			PostMessage(sender, isConnected ? "connect" : "disconnect");
		}

		private void ClientReceiverHandler(object sender, string strMessage)
		{
			PrintLog.Log("Message = {0}", strMessage.Trim());
			PostMessage(sender, strMessage);
		}

		/// <summary>
		/// Runs on the child's own thread, so that thread disconnects the child and removes it.
		/// </summary>
		private void ClientErrorHandler(object sender, string strError)
		{
			PrintLog.Log("Error = {0}", strError);

			// show error
			PostError(sender, strError);

			if (sender is TelnetCtrl)
			{
				// terminate client
				DisconnectClient(sender as TelnetCtrl);
			}
		}

		/// <summary>
		/// Send Message to connected clients
		/// </summary>
		/// <param name="msg"></param>
		public void SendMessage(string msg)
		{
			// Send only queues the text, so the lock is held briefly.
			lock (telnetClients)
			{
				foreach (var child in telnetClients)
				{
					if (child.IsConnected)
					{
						child.Send(msg);
					}
				}
			}
		}

		public void StopListening()
		{
			try
			{
				// Goes backwards because DisconnectClient removes each child from the list.
				// Exceptions are logged and the listener is stopped anyway.
				for (int i = ClientCounts - 1; i >= 0; --i)
				{
					var child = telnetClients[i];
					DisconnectClient(child);
				}
			}
			catch (Exception e)
			{
				PrintLog.Log("Exception = {0}", e.Message);
			}

			if (telnetListener != null)
			{
				telnetListener.Stop();
				telnetListener = null;
			}

			// Raised even when the server was not listening. StartListening calls StopListening
			// first, so subscribers see false and then true.
			ChangeListenState(false);
		}
		#endregion

		#region Event
		public event StateHandler ServerConnectHandler;
		private void ChangeListenState(bool bListening)
		{
			// change state
			IsListening = bListening;
			if (ServerConnectHandler != null)
			{
				ServerConnectHandler(this, bListening);
			}
		}

		public event MessageHandler ServerReceiverHandler;
		/// <summary>
		/// Only the logged copy is trimmed; handlers get the raw text.
		/// </summary>
		private void PostMessage(object sender, string msg)
		{
			PrintLog.Log("Message = {0}", msg.Trim());
			if (ServerReceiverHandler != null)
			{
				ServerReceiverHandler(sender, msg);
			}
		}

		public event MessageHandler ServerErrorHandler;
		private void PostError(object sender, string err)
		{
			PrintLog.Log("Error = {0}", err.Trim());
			if (ServerErrorHandler != null)
			{
				ServerErrorHandler(sender, err);
			}
		}
		#endregion
	}
}
