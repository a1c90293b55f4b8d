/*
 * Holds the RS232 settings edited in the settings window: baud rate, data bits, parity, stop bits,
 * hardware and software control, and terminator. Each setter ignores an unchanged value and
 * otherwise raises a change notification named after the property. SaveCommand posts
 * SAVE_RS232_CONFIG together with this view model, so the receiver reads the current values from
 * this instance.
 */
using Utility;

namespace VideoWallApp
{
    public class RS232ViewModel : BaseViewModel
    {
        #region Properties
        /// <summary>
        /// The Sel properties hold integers, starting at baud rate 4, data bits 1, parity 0, stop
        /// bits 0 and terminator 4.
        /// </summary>
        private int m_nSelBaudRate = 4;
        public int SelBaudRate
        {
            get { return m_nSelBaudRate; }
            set
            {
                if (m_nSelBaudRate == value) return;
                m_nSelBaudRate = value;
                OnPropertyChanged("SelBaudRate");
            }
        }

        private int m_nSelDataBits = 1;
        public int SelDataBits
        {
            get { return m_nSelDataBits; }
            set
            {
                if (m_nSelDataBits == value) return;
                m_nSelDataBits = value;
                OnPropertyChanged("SelDataBits");
            }
        }

        private int m_nSelParity = 0;
        public int SelParity
        {
            get { return m_nSelParity; }
            set
            {
                if (m_nSelParity == value) return;
                m_nSelParity = value;
                OnPropertyChanged("SelParity");
            }
        }

        private int m_nSelStopBits = 0;
        public int SelStopBits
        {
            get { return m_nSelStopBits; }
            set
            {
                if (m_nSelStopBits == value) return;
                m_nSelStopBits = value;
                OnPropertyChanged("SelStopBits");
            }
        }

        /// <summary>
        /// Both control settings are strings that start as "NONE".
        /// </summary>
        private string m_strHwControl = "NONE";
        public string HwControl
        {
            get { return m_strHwControl;}
            set
            {
                if (m_strHwControl == value) return;
                m_strHwControl = value;
                OnPropertyChanged("HwControl");
            }
        }

        private string m_strSwControl = "NONE";
        public string SwControl
        {
            get { return m_strSwControl; }
            set
            {
                if (m_strSwControl == value) return;
                m_strSwControl = value;
                OnPropertyChanged("SwControl");
            }
        }

        private int m_nSelTerminator = 4;
        public int SelTerminator
        {
            get { return m_nSelTerminator; }
            set
            {
                if (m_nSelTerminator == value) return;
                m_nSelTerminator = value;
                OnPropertyChanged("SelTerminator");
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Created on first access and always executable; it posts an array whose first element is
        /// the command id and whose second is this view model itself.
        /// </summary>
        private RelayCommand m_oSaveCommand = null;
        public RelayCommand SaveCommand
        {
            get
            {
                if (m_oSaveCommand == null)
                {
                    m_oSaveCommand = new RelayCommand();
                    m_oSaveCommand.CanExecuteAction = new System.Predicate<object>((obj) => {
                        return true;
                    });
                    m_oSaveCommand.ExecuteAction = new System.Action<object>((obj) => {
                        PostEvent( new object[] { UI_CMD.SAVE_RS232_CONFIG, this } );
                    });
                }
                return m_oSaveCommand;
            }
        }
        #endregion
    }
}
