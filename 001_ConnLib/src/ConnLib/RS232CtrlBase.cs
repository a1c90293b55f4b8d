/*
 * Serial port controller. Connect creates the port through the overridable CreateInstance,
 * attaches its data and error events, opens it and starts only the send thread, because incoming
 * data arrives through SerialPort.DataReceived and not from a receive thread. Each DataReceived
 * call adds the available text to the shared buffer, raises completed messages and signals
 * m_eventCanSendData. The send loop waits on that signal before it writes the next command
 * followed by Environment.NewLine. Disconnect stops the sender, then closes and disposes the port
 * and reports the disconnection.
 */
using System;
using System.Threading;
using System.IO.Ports;

using ConnLib.Log;

namespace ConnLib
{
	public class RS232CtrlBase : Controller
	{
		#region Field
		/// <summary>
		/// Serial port
		/// </summary>
		protected SerialPort serialPort;
		#endregion

		#region Protected Method
		/// <summary>
		/// Subclasses can return a SerialPort subtype; RS232Ctrl returns SerialPortEx.
		/// </summary>
		protected virtual SerialPort CreateInstance()
		{
			return new SerialPort();
		}
		#endregion

		#region Public Method
		/// <summary>
		/// An empty name returns without touching any existing port. Otherwise the previous port is
		/// closed before the new one is created.
		/// </summary>
		public override void Connect(string name, int rate)
		{
			if (string.IsNullOrEmpty(name))
				return;

			try
			{
				// release resource
				Disconnect();

				serialPort = CreateInstance();
				serialPort.PortName = name;
				serialPort.BaudRate = rate;
				serialPort.ErrorReceived += new SerialErrorReceivedEventHandler(ErrorReceivedHandler);
				serialPort.DataReceived += new SerialDataReceivedEventHandler(DataReceivedHandler);
				serialPort.Open();

				if (serialPort.IsOpen)
				{
					Initialize();

					ShowMessage("\r\nWelcome to RS232.\r\n");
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

		private void ErrorReceivedHandler(object sender, SerialErrorReceivedEventArgs e)
		{
			PrintLog.Log("[CommandDeliver] Error = {0}", e.EventType);
			ShowError(e.EventType.ToString());
		}

		/// <summary>
		/// The event is set at once so the first queued command goes out without waiting for a
		/// reply.
		/// </summary>
		protected override void Initialize()
		{
			// send
			m_isSending = true;
			m_threadSend = new Thread(new ThreadStart(Send));
			m_threadSend.Start();

			// set send state
			m_eventCanSendData.Set();
		}

		public override void Disconnect()
		{
			// release resource
			Release();

			if (serialPort != null)
			{
				// disonnect
				try
				{
					serialPort.Close();
				}
				catch (Exception e)
				{
					PrintLog.Log("[CommandDeliver] Exception = {0}", e.Message);
					ShowError(e.Message);
				}
				finally
				{
					// Removing a handler through a new delegate instance works, because delegates
					// compare equal by target and method.
					serialPort.DataReceived -= new SerialDataReceivedEventHandler(DataReceivedHandler);
					serialPort.ErrorReceived -= new SerialErrorReceivedEventHandler(ErrorReceivedHandler);
					serialPort.Dispose();
					serialPort = null;

					GC.Collect();

					ChangeConnection(false);
				}
			}
		}

		/// <summary>
		/// Never runs: this Initialize starts no receive thread, so Release finds m_threadReceive
		/// null and skips it.
		/// </summary>
		protected override void Receive()
		{
			// no support
			throw new NotSupportedException();
		}

		/// <summary>
		/// SerialPort raises this event on a secondary thread, so ReceiverHandler subscribers are
		/// called on that thread.
		/// </summary>
		private void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
		{
			SerialPort sp = sender as SerialPort;
			if (sp == null || !sp.IsOpen)
				return;

			try
			{
				// receive message
				m_strReceivedMessage += sp.ReadExisting();
				ShowMessage();

				// set send state
				m_eventCanSendData.Set();
			}
			catch (Exception ex)
			{
				PrintLog.Log("[CommandDeliver] Exception = {0}", ex.Message);
				ShowError(ex.Message);
			}
		}

		protected override void Send()
		{
			try
			{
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
						if (!string.IsNullOrEmpty(strCmd))
						{
							// The event is reset before the write, so the next pass waits for data
							// that arrives after this command.
							m_eventCanSendData.Reset();

							m_strBackupCommand = strCmd;

							// send
							serialPort.Write(strCmd + Environment.NewLine);
						}

						// This leaves about 100 ms between passes.
						Thread.Sleep(100);
					}
				}
			}
			catch (Exception e)
			{
				PrintLog.Log("[CommandDeliver] Exception = {0}", e.Message);
				ShowError(e.Message);
			}
		}
		#endregion
	}
}
