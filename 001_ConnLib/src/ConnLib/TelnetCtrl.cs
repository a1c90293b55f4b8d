/*
 * TCP text controller. It either opens its own TcpClient or takes over one that is already
 * connected, as TelnetServer does, and then runs the base receive and send threads over the
 * NetworkStream. The receive loop decodes bytes as ASCII into the shared buffer, raises completed
 * messages and signals m_eventCanSendData. The send loop waits on that signal for up to
 * WaitTimeout before it writes the next command with Environment.NewLine. Both loops call
 * IsConnectionLost. When the peer has closed, they show any error they recorded and call
 * Disconnect from their own thread.
 */
using System;
using System.Text;
using System.Threading;
using System.Net.Sockets;

using ConnLib.Log;

namespace ConnLib
{
	public class TelnetCtrl : Controller
	{
		#region Field
		private TcpClient telnetClient;
		private NetworkStream telnetStream;
		#endregion

		#region Public Method
		/// <summary>
		/// Takes over an already connected client with 1000 ms timeouts, where the other overload
		/// uses 3000 ms, and sends no welcome text.
		/// </summary>
		public void Connect(TcpClient client)
		{
			// check client
			if (client == null)
				return;

			try
			{
				// release resource
				Disconnect();

				telnetClient = client;
				telnetClient.SendTimeout = 1000;
				telnetClient.ReceiveTimeout = 1000;

				// check connection
				if (telnetClient.Connected)
				{
					telnetStream = telnetClient.GetStream();

					Initialize();
					ChangeConnection(true);
				}
				else
				{
					// release resource
					Disconnect();
				}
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
		/// ip is passed to TcpClient.Connect, which also accepts a host name. A refused connection
		/// throws, is reported through ShowError, and cleans up through Disconnect.
		/// </summary>
		public override void Connect(string ip, int port)
		{
			if (string.IsNullOrEmpty(ip))
				return;

			try
			{
				// release resource
				Disconnect();

				telnetClient = new TcpClient();
				telnetClient.SendTimeout = 3000;
				telnetClient.ReceiveTimeout = 3000;
				telnetClient.Connect(ip, port);

				// check connection
				if (telnetClient.Connected)
				{
					telnetStream = telnetClient.GetStream();

					Initialize();
					ChangeConnection(true);
				}
				else
				{
					// release resource
					Disconnect();
				}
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
		/// Release runs first so both loops stop before the client is closed. After the first call
		/// telnetClient is null, so a repeated call raises no second disconnect event.
		/// </summary>
		public override void Disconnect()
		{
			// release resource
			Release();

			if (telnetClient != null)
			{
				telnetClient.Close();
				telnetClient = null;
				ChangeConnection(false);
			}
		}

		/// <summary>
		/// The loss check runs before the read, so data already waiting is delivered before the
		/// disconnect. Example: the peer sends "bye\r\n" and closes. Peek returns 5 bytes, so the
		/// connection is not treated as lost and the text is read. On the next pass Peek returns 0
		/// and the loop disconnects.
		/// </summary>
		protected override void Receive()
		{
			string strError = string.Empty;
			bool isLost = false;

			// receive message
			while (m_isReceiving)
			{
				// check connection
				isLost = IsConnectionLost();

				if (telnetStream.CanRead && telnetStream.DataAvailable)
				{
					// received message
					try
					{
						while (telnetStream.DataAvailable)
						{
							// Each read returns up to ReceiveBufferSize bytes and can split a line
							// anywhere; the shared buffer joins the pieces.
							var byteData = new byte[telnetClient.ReceiveBufferSize];
							int nReceived = telnetStream.Read(byteData, 0, byteData.Length);
							m_strReceivedMessage += Encoding.ASCII.GetString(byteData, 0, nReceived);

							ShowMessage();
						}
					}
					catch (SocketException e)
					{
						strError = String.Format("{0} ({1})", e.Message, e.ErrorCode);
						PrintLog.Log("[CommandDeliver] SocketException = {0}", strError);
					}
					catch (System.IO.IOException e)
					{
						if (e.InnerException is SocketException)
						{
							var sockEx = e.InnerException as SocketException;
							strError = String.Format("{0} ({1})", sockEx.Message, sockEx.ErrorCode);
							PrintLog.Log("[CommandDeliver] IOException = {0}", strError);
						}
						else
						{
							strError = e.Message;
							PrintLog.Log("[CommandDeliver] IOException = {0}", strError);
						}
					}
					catch (Exception e)
					{
						strError = e.Message;
						PrintLog.Log("[CommandDeliver] Exception = {0}", strError);
					}

					// The signal is set after every read pass, including one that failed, so the
					// sender is not held up by a read error.
					m_eventCanSendData.Set();
				}

				// check state
				if (isLost)
				{
					if (!string.IsNullOrEmpty(strError))
					{
						ShowError(strError);
					}

					// release resource
					Disconnect();
					break;
				}

				Thread.Sleep(100);
			}
		}

		protected override void Send()
		{
			string strError = string.Empty;
			bool isLost = false;

			// send command
			while (m_isSending)
			{
				while (m_isSending && !HasCommand)
				{
					Thread.Sleep(1);
				}

				// check state to send data or not
				if (!m_eventCanSendData.WaitOne(WaitTimeout))
				{
					PrintLog.Log("[CommandDeliver] Wait receive timeout.");

					// retry
					Retry();
				}

				// get command
				string strCmd = PopCommand();

				// check flag
				if (m_isSending)
				{
					// check connection
					isLost = IsConnectionLost();

					if (telnetStream.CanWrite && !string.IsNullOrEmpty(strCmd))
					{
						// The event is reset before the write, so the next command waits for data
						// that arrives after this one.
						m_eventCanSendData.Reset();

						m_strBackupCommand = strCmd;

						// send message
						try
						{
							var byteData = Encoding.ASCII.GetBytes(strCmd + Environment.NewLine);
							telnetStream.Write(byteData, 0, byteData.Length);
						}
						catch (SocketException e)
						{
							strError = String.Format("{0} ({1})", e.Message, e.ErrorCode);
							PrintLog.Log("[CommandDeliver] SocketException = {0}", strError);
						}
						catch (System.IO.IOException e)
						{
							if (e.InnerException is SocketException)
							{
								var sockEx = e.InnerException as SocketException;
								strError = String.Format("{0} ({1})", sockEx.Message, sockEx.ErrorCode);
								PrintLog.Log("[CommandDeliver] IOException = {0}", strError);
							}
							else
							{
								strError = e.Message;
								PrintLog.Log("[CommandDeliver] IOException = {0}", strError);
							}
						}
						catch (Exception e)
						{
							strError = e.Message;
							PrintLog.Log("[CommandDeliver] Exception = {0}", strError);
						}
					}

					// check state
					if (isLost)
					{
						if (!string.IsNullOrEmpty(strError))
						{
							ShowError(strError);
						}

						// release resource
						Disconnect();
						break;
					}

					Thread.Sleep(100);
				}
			}
		}
		#endregion

		#region Private Method
		/// <summary>
		/// Poll(0, SelectRead) returns true when data is waiting or the peer has closed. A Peek
		/// that returns 0 bytes tells the two apart, and because Peek does not consume data, the
		/// receive loop still reads it. Returns false when the client already reports not
		/// connected, and true on a SocketException.
		/// </summary>
		private bool IsConnectionLost()
		{
			bool isLost = false;
			byte[] tmp = new byte[1];

			try
			{
				if (telnetClient.Connected && telnetClient.Client.Poll(0, SelectMode.SelectRead))
				{
					isLost = (0 == telnetClient.Client.Receive(tmp, SocketFlags.Peek));
				}
			}
			catch (SocketException)
			{
				isLost = true;
			}

			return isLost;
		}
		#endregion
	}
}
