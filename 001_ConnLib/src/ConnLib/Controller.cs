/*
 * Abstract base for connection controllers. It holds a command queue guarded by m_objLock, a send
 * thread and a receive thread whose loops subclasses implement, and events for connection changes,
 * received text and errors. Callers queue text with Send, and a subclass send loop takes it out
 * with PopCommand. m_eventCanSendData is the signal a send loop can wait on between commands, and
 * Retry puts the last sent command back at the head of the queue. Received text collects in
 * m_strReceivedMessage until a terminator completes it. Subclasses call Initialize once the
 * transport is open and Release before closing it.
 */
using System;
using System.Text;
using System.Threading;
using System.Collections.Generic;

using ConnLib.Log;

namespace ConnLib
{
	public abstract class Controller
	{
		#region Field
		/// <summary>
		/// Control command
		/// </summary>
		protected List<string> m_listCommand = new List<string>();

		/// <summary>
		/// Lock object
		/// </summary>
		protected object m_objLock = new object();

		/// <summary>
		/// Handling multi-threads
		/// </summary>
		protected AutoResetEvent m_eventCanSendData = new AutoResetEvent(false);

		// Terminal control
		protected Thread m_threadSend;
		/// <summary>
		/// Loop flag for the send thread; Release clears it so the loop ends.
		/// </summary>
		protected bool m_isSending;

		// Terminal monitor
		protected Thread m_threadReceive;
		/// <summary>
		/// Loop flag for the receive thread; Release clears it so the loop ends.
		/// </summary>
		protected bool m_isReceiving;

		/// <summary>
		/// Received message
		/// </summary>
		protected string m_strReceivedMessage = string.Empty;

		/// <summary>
		/// For re-send command
		/// </summary>
		protected string m_strBackupCommand = string.Empty;

		/// <summary>
		/// Enable retry
		/// </summary>
		protected bool m_isEnableRetry;

		/// <summary>
		/// Connection state
		/// </summary>
		protected bool m_isConnected;

		/// <summary>
		/// Waiting for response when sent command
		/// </summary>
		protected int m_nWaitTimeout = 3000;

		/// <summary>
		/// General end of transmission in ASCII
		/// </summary>
		public readonly static string EOT = Encoding.ASCII.GetString(new byte[] { 0x04 });
		#endregion

		#region Property
		/// <summary>
		/// When false, Retry does nothing, so a command whose reply timed out is not sent again.
		/// </summary>
		public bool EnableRetry
		{
			get { return m_isEnableRetry; }
			set { m_isEnableRetry = value; }
		}

		/// <summary>
		/// Milliseconds a send loop waits on m_eventCanSendData before calling Retry.
		/// </summary>
		public int WaitTimeout
		{
			get { return m_nWaitTimeout; }
			set { m_nWaitTimeout = value; }
		}

		/// <summary>
		/// Changed only through ChangeConnection.
		/// </summary>
		public bool IsConnected
		{
			get { return m_isConnected; }
		}
		#endregion

		#region Event
		public event StateHandler ConnectionHandler;
		/// <summary>
		/// The flag is set before the event is raised, so handlers that read IsConnected see the
		/// new state.
		/// </summary>
		protected void ChangeConnection(bool isConnected)
		{
			// change connection
			m_isConnected = isConnected;
			if (ConnectionHandler != null)
			{
				ConnectionHandler(this, isConnected);
			}
		}

		public event MessageHandler ReceiverHandler;
		/// <summary>
		/// Only the last character is checked. Chunks "OK" then "\r\n" raise "OK\r\n" once and
		/// empty the buffer. A chunk "A\rB" stays buffered until a later chunk ends with CR, LF or
		/// EOT, and both lines then arrive as one message.
		/// </summary>
		protected void ShowMessage()
		{
			// show receive message
			if (m_strReceivedMessage.EndsWith("\r", StringComparison.Ordinal) || m_strReceivedMessage.EndsWith("\n", StringComparison.Ordinal) || m_strReceivedMessage.EndsWith(EOT, StringComparison.Ordinal))
			{
				PrintLog.Log("Receive: {0}", m_strReceivedMessage);
				ShowMessage(m_strReceivedMessage);

				// clear
				m_strReceivedMessage = string.Empty;
			}
		}

		protected void ShowMessage(string strMessage)
		{
			ShowMessage(this, strMessage);
		}

		/// <summary>
		/// The sender overload lets UdpBase report the remote endpoint as the sender instead of the
		/// controller.
		/// </summary>
		protected void ShowMessage(object sender, string strMessage)
		{
			if (ReceiverHandler != null)
			{
				ReceiverHandler(sender, strMessage);
			}
		}

		public event MessageHandler ErrorHandler;
		protected void ShowError(string strError)
		{
			if (ErrorHandler != null)
			{
				ErrorHandler(this, strError);
			}
		}
		#endregion

		#region De/Constructor
		protected Controller()
		{ }

		~Controller()
		{
			// release resource
			Disconnect();
		}
		#endregion

		#region Public Method
		/// <summary>
		/// The meaning of the arguments depends on the subclass: address and port for the network
		/// ones, port name and baud rate for serial.
		/// </summary>
		public abstract void Connect(string strParam, int nParam);
		public abstract void Disconnect();
		protected abstract void Receive();
		protected abstract void Send();
		#endregion

		#region Protected Method
		/// <summary>
		/// The sender is stopped first. Setting the event wakes a sender blocked in WaitOne so it
		/// sees the cleared flag. Each join waits at most 5000 ms, and the thread reference is
		/// dropped even if the thread has not ended. The queue is cleared so that no command from
		/// this connection is left for the next one.
		/// </summary>
		protected virtual void Release()
		{
			if (m_threadSend != null)
			{
				m_isSending = false;

				// avoid receive thread stop
				m_eventCanSendData.Set();

				m_threadSend.Join(5000);
				m_threadSend = null;
			}

			// clear command
			ClearCommand();

			if (m_threadReceive != null)
			{
				m_isReceiving = false;
				m_threadReceive.Join(5000);
				m_threadReceive = null;
			}
		}

		/// <summary>
		/// The receiver starts first, with a one second pause before the sender. The send event
		/// starts unset, so until the receiver signals data, the first WaitOne in a send loop runs
		/// until it times out.
		/// </summary>
		protected virtual void Initialize()
		{
			// receive
			m_isReceiving = true;
			m_threadReceive = new Thread(new ThreadStart(Receive));
			m_threadReceive.Start();

			Thread.Sleep(1000);

			// send
			m_isSending = true;
			m_threadSend = new Thread(new ThreadStart(Send));
			m_threadSend.Start();
		}

		/// <summary>
		/// The command goes in at index 0 so it goes ahead of newer commands. The backup is cleared
		/// so that a second timeout does not insert it again. Example: queue [B] with backup A
		/// becomes [A, B] with an empty backup.
		/// </summary>
		protected virtual void Retry()
		{
			if (!m_isEnableRetry)
				return;

			lock (m_objLock)
			{
				// recovery
				m_listCommand.Insert(0, m_strBackupCommand);
				m_strBackupCommand = string.Empty;
			}
		}
		#endregion

		#region Command Manipulation
		/// <summary>
		/// priority is a queue index. With [A, B, C], Send("X", 1) gives [A, X, B, C], 0 puts the
		/// command first, and an index past Count appends it.
		/// </summary>
		public void Send(string strCommand, int priority = -1)
		{
			if (priority < 0)
			{
				// default execution
				PushCommand(strCommand);
			}
			else
			{
				// priority order execution
				InsertCommand(priority, strCommand);
			}
		}

		protected void InsertCommand(int index, string cmd)
		{
			lock (m_objLock)
			{
				if (index < m_listCommand.Count)
				{
					m_listCommand.Insert(index, cmd);
				}
				else
				{
					m_listCommand.Add(cmd);
				}
			}
		}

		protected void PushCommand(string cmd)
		{
			lock (m_objLock)
			{
				m_listCommand.Add(cmd);
			}
		}

		/// <summary>
		/// Returns an empty string when the queue is empty, and send loops treat that as nothing to
		/// send.
		/// </summary>
		protected string PopCommand()
		{
			string strCmd = string.Empty;

			lock (m_objLock)
			{
				if (0 < m_listCommand.Count)
				{
					strCmd = m_listCommand[0];
					m_listCommand.RemoveAt(0);

					PrintLog.Log("Send: {0}", strCmd);
				}
			}

			return strCmd;
		}

		protected void ClearCommand()
		{
			lock (m_objLock)
			{
				m_listCommand.Clear();
			}
		}

		/// <summary>
		/// Send loops poll this while they wait for work.
		/// </summary>
		protected bool HasCommand
		{
			get
			{
				return (0 != m_listCommand.Count);
			}
		}
		#endregion
	}
}
