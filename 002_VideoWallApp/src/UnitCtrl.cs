/*
 * Wraps one device link, picking a telnet or RS-232 controller from the control type and passing
 * that controller's connection, receive and error callbacks to the public handlers after logging
 * each one. Connect creates the controller and subscribes to its three handlers only when none
 * exists. Disconnect unsubscribes and drops it, so the next Connect builds a fresh one. Both run
 * under a lock on the instance, and a call that finds the link already in the requested state only
 * re-raises that state. SendCommand passes text to the current controller without taking the lock.
 */
using ConnLib;
using ConnLib.Log;
using System;
using Utility;

namespace VideoWallApp
{
    public class UnitCtrl
    {
        public ConnLib.Param.CTRL_TYPE eType { get; private set; }
        public String strContent { get; private set; }
        public Int32 nTag { get; private set; }

        /// <summary>
        /// False whenever no controller exists, so it is safe to read before Connect or after
        /// Disconnect.
        /// </summary>
        public Boolean IsConnected
        {
            get
            {
                if (m_oCtrl == null)
                    return false;

                return m_oCtrl.IsConnected;
            }
        }

        private Controller m_oCtrl = null;

        public StateHandler ConnectState;
        public MessageHandler ReceiveMessage;
        public MessageHandler OccurError;

        public UnitCtrl(ConnLib.Param.CTRL_TYPE type, string content)
        {
            // The tag is the TCP port (23) for telnet and the baud rate (19200) otherwise.
            // Unsupported types are rejected later, in Connect.
            Initialize(type, content, type == ConnLib.Param.CTRL_TYPE.TELNET ? 23 : (Int32)ConnLib.Param.BAUD_RATE.RATE_19200);
        }

        public UnitCtrl(ConnLib.Param.CTRL_TYPE type, String content, Int32 tag)
        {
            Initialize(type, content, tag);
        }

        private void Initialize(ConnLib.Param.CTRL_TYPE type, String content, Int32 tag)
        {
            eType = type;
            strContent = content;
            nTag = tag;     // TCP: 23, Serial port: 19200
        }

        public void Dispose()
        {
            Disconnect();
        }

        /// <summary>
        /// The finalizer runs Disconnect, which on an unconnected unit still raises ConnectState
        /// with false.
        /// </summary>
        ~UnitCtrl()
        {
            Dispose();
        }

        public void Connect()
        {
            lock (this)
            {
                // No second connection is opened; listeners still receive true.
                if (IsConnected)
                {
                    OnConnectState(this, true);
                    return;
                }

                // A controller kept from an earlier Connect that did not connect is reused rather
                // than rebuilt, so its handlers are attached only once.
                if (m_oCtrl == null)
                {
                    switch (eType)
                    {
                        case ConnLib.Param.CTRL_TYPE.TELNET:
                            m_oCtrl = new TelnetCtrl();
                            break;

                        case ConnLib.Param.CTRL_TYPE.RS232:
                            m_oCtrl = new RS232Ctrl();
                            break;

                        // The field stays null, so every later Connect reports the same error
                        // again.
                        default:
                            OnOccurError(this, "Type not support.");
                            return;
                    }

                    m_oCtrl.ConnectionHandler += OnConnectState;
                    m_oCtrl.ReceiverHandler += OnReceiveMessage;
                    m_oCtrl.ErrorHandler += OnOccurError;
                }

                m_oCtrl.Connect(strContent, nTag);
            }
        }

        /// <summary>
        /// Each relay passes this unit as sender, so listeners see the UnitCtrl rather than the
        /// inner controller.
        /// </summary>
        private void OnConnectState(Object sender, Boolean connect)
        {
            PrintLog.Log("connect: {0}", connect);

            if (ConnectState != null)
                ConnectState(this, connect);
        }

        private void OnReceiveMessage(Object sender, String message)
        {
            PrintLog.Log("receive: {0}", message);

            if (ReceiveMessage != null)
                ReceiveMessage(this, message);
        }

        private void OnOccurError(Object sender, String error)
        {
            PrintLog.Log("error: {0}", error);

            if (OccurError != null)
                OccurError(this, error);
        }

        public void Disconnect()
        {
            lock (this)
            {
                // A controller that exists but is not connected is kept with its subscriptions;
                // only false is raised.
                if (!IsConnected)
                {
                    OnConnectState(this, false);
                    return;
                }

                m_oCtrl.Disconnect();
                // Unsubscribing before the field is cleared stops the discarded controller from
                // calling back into this unit.
                m_oCtrl.ConnectionHandler -= OnConnectState;
                m_oCtrl.ReceiverHandler -= OnReceiveMessage;
                m_oCtrl.ErrorHandler -= OnOccurError;
                m_oCtrl = null;
            }
        }

        public void SendCommand(String command)
        {
            // Commands are dropped silently before the first Connect and after Disconnect. The
            // field is read once, as Disconnect may clear it on another thread.
            var ctrl = m_oCtrl;
            if (ctrl == null)
                return;

            PrintLog.Log("send: {0}", command);
            ctrl.Send(command);
        }
    }
}
