/*
 * Holds the auto power settings shown by the auto power dialog: a timeout text, a turn-off flag,
 * one command model each for power off and power on, and the RS232 setup. Changes to Timeout and
 * TurnOff are passed on at once through PostEvent. The test and save commands post a request that
 * carries this whole model, so the handler reads the command models from it. No sending or storing
 * happens here, and RS232Setup starts null until the dialog's load handler fills it.
 */
namespace VideoWallApp
{
    public class AutoPowerViewModel : BaseViewModel
    {
        /// <summary>
        /// Kept as text, as it is entered in the dialog; "5" is the starting value.
        /// </summary>
        private string m_strTimeout = "5";
        private bool m_bTurnOff;        
        /// <summary>
        /// Both command models start with their own defaults: RS232 channel, hex mode and an empty
        /// command.
        /// </summary>
        private AutoPowerCmdViewModel m_vmPowerOffCmd = new AutoPowerCmdViewModel();
        private AutoPowerCmdViewModel m_vmPowerOnCmd = new AutoPowerCmdViewModel();
        private Utility.RelayCommand m_oPowerOffTestCommand;
        private Utility.RelayCommand m_oPowerOffSaveCommand;

        private Utility.RelayCommand m_oPowerOnTestCommand;
        private Utility.RelayCommand m_oPowerOnSaveCommand;
        private RS232ViewModel m_vmRS232Setup;

        public AutoPowerViewModel() : base() { }


        public string Timeout
        {
            get { return m_strTimeout; }
            set
            {
                if (m_strTimeout == value) return;
                m_strTimeout = value;
                // The new text is posted without any check, before listeners are told of the
                // change.
                PostEvent(POWER_CONFIG.SET_POWER_TIMEOUT, value);
                OnPropertyChanged("Timeout");
            }
        }

        public bool TurnOff
        {
            get { return m_bTurnOff; }
            set
            {
                if (m_bTurnOff == value) return;
                m_bTurnOff = value;
                // Each change of the flag is posted before the change notification is raised.
                PostEvent(POWER_CONFIG.SET_POWER_STATE, value);
                OnPropertyChanged("TurnOff");
            }
        }


        public AutoPowerCmdViewModel PowerOffCmd
        {
            get { return m_vmPowerOffCmd; }
            set
            {
                // Replacing the model swaps the object that the power-off command fields bind to.
                if (m_vmPowerOffCmd == value) return;
                m_vmPowerOffCmd = value;
                OnPropertyChanged("PowerOffCmd");
            }
        }

        public Utility.RelayCommand PowerOffTestCommand
        {
            get
            {
                // Created on first read and cached, so bindings get the same instance each time;
                // it can always run.
                if (null == m_oPowerOffTestCommand)
                {
                    m_oPowerOffTestCommand = new Utility.RelayCommand();
                    m_oPowerOffTestCommand.CanExecuteAction = (obj) => { return true; };
                    m_oPowerOffTestCommand.ExecuteAction = (obj) => {
                        // Posts the test request with this model, which holds both commands and
                        // the RS232 setup.
                        PostEvent(UI_CMD.TEST_POWER_OFF, this);
                    };
                }
                return m_oPowerOffTestCommand;
            }
        }

        public Utility.RelayCommand PowerOffSaveCommand
        {
            get
            {
                if (null == m_oPowerOffSaveCommand)
                {
                    m_oPowerOffSaveCommand = new Utility.RelayCommand();
                    m_oPowerOffSaveCommand.CanExecuteAction = (obj) => { return true; };
                    m_oPowerOffSaveCommand.ExecuteAction = (obj) => {
                        // Saving, like testing, posts this model rather than the power-off command
                        // alone.
                        PostEvent(UI_CMD.SAVE_POWER_OFF, this);
                    };
                }
                return m_oPowerOffSaveCommand;
            }
        }

        public AutoPowerCmdViewModel PowerOnCmd
        {
            get { return m_vmPowerOnCmd; }
            set
            {
                if (m_vmPowerOnCmd == value) return;
                m_vmPowerOnCmd = value;
                OnPropertyChanged("PowerOnCmd");
            }
        }


        public Utility.RelayCommand PowerOnTestCommand
        {
            get
            {
                // Built lazily and cached in the same way as the power-off commands.
                if (null == m_oPowerOnTestCommand)
                {
                    m_oPowerOnTestCommand = new Utility.RelayCommand();
                    m_oPowerOnTestCommand.CanExecuteAction = (obj) => { return true; };
                    m_oPowerOnTestCommand.ExecuteAction = (obj) => {
                        PostEvent(UI_CMD.TEST_POWER_ON, this);
                    };
                }
                return m_oPowerOnTestCommand;
            }
        }

        public Utility.RelayCommand PowerOnSaveCommand
        {
            get
            {
                if (null == m_oPowerOnSaveCommand)
                {
                    m_oPowerOnSaveCommand = new Utility.RelayCommand();
                    m_oPowerOnSaveCommand.CanExecuteAction = (obj) => { return true; };
                    m_oPowerOnSaveCommand.ExecuteAction = (obj) => {
                        PostEvent(UI_CMD.SAVE_POWER_ON, this);
                    };
                }
                return m_oPowerOnSaveCommand;
            }
        }

        public RS232ViewModel RS232Setup
        {
            get { return m_vmRS232Setup; }
            set
            {
                // The dialog's Window_Loaded assigns this when it is still null.
                if (m_vmRS232Setup == value) return;
                m_vmRS232Setup = value;
                OnPropertyChanged("RS232Setup");
            }
        }
    }
}
