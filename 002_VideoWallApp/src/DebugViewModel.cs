/*
 * Backs the debug console: a request line the user types, a response log of echoed requests and
 * incoming messages, and a ten-entry history walked with the up and down commands. SendCommand
 * runs SendRequest, which echoes the text, hands it to SendMessage subscribers and to
 * EventManager, stores it, and clears the input. UpCommand and DownCommand move m_nCurRequestIndex
 * through the history via PreviousRequest, which clamps it to the valid range. OnReceiveMessage
 * appends incoming text only while IsShowed is true, and DebugWindow keeps that flag set while it
 * is open.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Collections.Generic;

namespace VideoWallApp
{
    public class DebugViewModel : Utility.ViewModel
    {
        /// <summary>
        /// The capacity of 10 serves as the history limit. Once the count reaches it, SendRequest
        /// drops the oldest entry before adding, so the list never passes ten and the capacity
        /// stays 10.
        /// </summary>
        private List<string> m_listRequest = new List<string>(10);
        private string m_strRequest = string.Empty;
        private string m_strResponse = string.Empty;

        /// <summary>
        /// Sits one past the newest entry after a send, so the first Up lands on the newest
        /// request.
        /// </summary>
        private int m_nCurRequestIndex = -1;

        public bool IsShowed { get; set; }
        public string Request
        {
            get { return m_strRequest; }
            set
            {
                if (m_strRequest == value)
                {
                    return;
                }
                m_strRequest = value;
                OnPropertyChanged("Request");
            }
        }
        public string Response
        {
            get { return m_strResponse; }
            set
            {
                if (m_strResponse == value)
                {
                    return;
                }
                m_strResponse = value;
                OnPropertyChanged("Response");
            }
        }

        private Utility.RelayCommand m_oClearCommand;
        public Utility.RelayCommand ClearCommand
        {
            get
            {
                if (m_oClearCommand == null)
                {
                    m_oClearCommand = new Utility.RelayCommand();
                    m_oClearCommand.CanExecuteAction = (obj) => { return true; };
                    m_oClearCommand.ExecuteAction = (obj) =>
                    {
                        // Clear
                        Response = string.Empty;
                    };
                }

                return m_oClearCommand;
            }
        }

        private Utility.RelayCommand m_oSendCommand;
        public Utility.RelayCommand SendCommand
        {
            get
            {
                if (m_oSendCommand == null)
                {
                    m_oSendCommand = new Utility.RelayCommand();
                    m_oSendCommand.CanExecuteAction = (obj) => { return true; };
                    m_oSendCommand.ExecuteAction = (obj) =>
                    {
                        // Send
                        SendRequest();
                    };
                }

                return m_oSendCommand;
            }
        }

        private Utility.RelayCommand m_oUpCommand;
        public Utility.RelayCommand UpCommand
        {
            get
            {
                if (m_oUpCommand == null)
                {
                    m_oUpCommand = new Utility.RelayCommand();
                    m_oUpCommand.CanExecuteAction = (obj) => { return true; };
                    m_oUpCommand.ExecuteAction = (obj) =>
                    {
                        // up
                        PreviousRequest(m_nCurRequestIndex - 1);
                    };
                }

                return m_oUpCommand;
            }
        }

        private Utility.RelayCommand m_oDownCommand;
        public Utility.RelayCommand DownCommand
        {
            get
            {
                if (m_oDownCommand == null)
                {
                    m_oDownCommand = new Utility.RelayCommand();
                    m_oDownCommand.CanExecuteAction = (obj) => { return true; };
                    m_oDownCommand.ExecuteAction = (obj) =>
                    {
                        // down
                        PreviousRequest(m_nCurRequestIndex + 1);
                    };
                }

                return m_oDownCommand;
            }
        }

        private void SendRequest()
        {
            if (string.IsNullOrEmpty(Request))
            {
                return;
            }

            // The echo goes into the log before the send, so any reply appended during
            // OnSendMessage lands after it.
            Response += Request + Environment.NewLine;

            OnSendMessage(Request);

            if (m_listRequest.Count() >= m_listRequest.Capacity)
            {
                m_listRequest.RemoveAt(0);
            }
            m_listRequest.Add(Request);
            // Example: after sending "a" then "b", the list is [a, b] and the index is 2. Up gives
            // index 1 ("b"), Up again gives 0 ("a"), and a third Up stays at 0.
            m_nCurRequestIndex = m_listRequest.Count();
            // Clearing the input comes last because OnSendMessage passes Request, not its
            // argument, to SendMessage subscribers.
            Request = string.Empty;
        }

        private void PreviousRequest(int index)
        {
            if (m_listRequest.Count() <= 0)
            {
                return;
            }

            if (index < 0)
            {
                index = 0;
            }
            // Down past the newest entry clamps to it, so Down on the last entry keeps showing
            // that entry instead of clearing the input.
            if (index >= m_listRequest.Count())
            {
                index = m_listRequest.Count() - 1;
            }

            Request = m_listRequest[index];
            m_nCurRequestIndex = index;
        }

        public ConnLib.MessageHandler SendMessage;
        public void OnSendMessage(string message)
        {
            if (SendMessage != null)
            {
                SendMessage(this, Request);
            }

            // Each sent line is also posted as an EXECUTE_COMMAND event carrying UI_CMD.DEBUG_ON
            // and the text, so EventManager command subscribers see it as well.
            EventManager.Singleton.PostEvent(EventManager.EVENT_ID.EXECUTE_COMMAND, UI_CMD.DEBUG_ON, message);
        }
        public void OnReceiveMessage(object sender, string message)
        {
            // Incoming messages are dropped while the window is closed, not buffered.
            if (!IsShowed)
            {
                return;
            }

            UnitCtrl ctrl = sender as UnitCtrl;
            if (ctrl != null)
            {
                // Messages from a UnitCtrl get its strContent in brackets as a prefix; other
                // senders, including null, add the bare text.
                Response += string.Format("[{0}] ", ctrl.strContent);
                Response += message;
            }
            else
            {
                Response += message;
            }

            Response += Environment.NewLine;
        }
    }
}
