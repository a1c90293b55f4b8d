/*
 * Exposes one unit's UnitModel to the view. Property reads go to the model, and writes store into
 * the model and then post a command key and value through PostEvent. Initialize wraps the model's
 * network, input and output items once and forwards the model's PropertyChanged so bound views
 * refresh. Volume and delay pass through OnValueChanged, which holds back the newest value while
 * CanExecuteCommand has switched posting off, and posts it when posting is switched back on.
 * InputItemViewModel and OutputItemViewModel wrap item models the same way, and their save
 * commands post their item model under a save key.
 */
using ConnLib;
using DiscoveryLib;
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Utility;
using ConnLib.Param;

namespace VideoWallApp
{
    /// <summary>
    /// Unit 與 View 介面間的 ViewModel
    /// </summary>
    public class UnitViewModel : BaseViewModel
    {
        private bool m_bIsSelected;
        private UnitModel m_oModel;
        private NetworkViewModel m_vmNetworkItem;
        private ObservableCollection<InputItemViewModel> m_obcInputItems = new ObservableCollection<InputItemViewModel>();
        private ObservableCollection<OutputItemViewModel> m_obcOutputItems = new ObservableCollection<OutputItemViewModel>();

        /// <summary>
        /// Key and value held back while m_bCanExecute is false; the key stays null until a value
        /// is first held.
        /// </summary>
        protected Enum m_eLastKey;
        protected Int32 m_nLastValue;
        /// <summary>
        /// Starts true, so values post at once until CanExecuteCommand turns posting off.
        /// </summary>
        private Boolean m_bCanExecute = true;

        private RelayCommand m_oCanExecuteCommand;
        private RelayCommand m_oSystemCommand;

        #region Property

        public Boolean IsSelected
        {
            get { return m_bIsSelected; }
            set
            {
                if (m_bIsSelected == value)
                    return;

                m_bIsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public UnitModel Model
        {
            get
            {
                if (m_oModel == null)
                    m_oModel = new UnitModel();

                return m_oModel;
            }
        }

        public Int32 Index
        {
            get { return Model.Index; }
        }

        public String UnitName
        {
            // For example, index 2 with CtrlName "COM3" gives "2-COM3".
            get { return String.Format("{0}-{1}", Index, Model.CtrlName); }
        }

        public Boolean IsConnected
        {
            get { return Model.IsConnected; }
            // Only asks the model to connect or disconnect, and only when the value differs; no
            // PropertyChanged is raised here.
            set
            {
                if (Model.IsConnected == value)
                    return;

                Model.ConnectUnit(value);
            }
        }

        public Boolean IsReady
        {
            // True only once the model reports INIT_FINISHED.
            get { return Model.IsInitFinished(INIT_STATUS.INIT_FINISHED); }
        }

        public String ModelName
        {
            get { return Model.ModelName; }
        }

        public String SerialNumber
        {
            get { return Model.SerialNumber; }
        }

        public String FwVersion
        {
            get { return Model.FwVersion; }
        }

        public String FwFile
        {
            get { return Model.FwFile; }
            set
            {
                Model.FwFile = value;
                // Posts UPDATE_FW with the file text on every set, even when the value is
                // unchanged.
                PostEvent(SYSTEM_CMD.UPDATE_FW, value);
            }
        }

        /// <summary>
        /// 網路相關項目
        /// </summary>
        public NetworkViewModel NetworkItem
        {
            get
            {
                if (m_vmNetworkItem == null)
                {
                    // Fallback used only when no network item was assigned; it wraps a null model.
                    m_vmNetworkItem = new NetworkViewModel(null);
                }
                return m_vmNetworkItem;
            }
            set
            {
                if (m_vmNetworkItem == value)
                    return;

                m_vmNetworkItem = value;
                OnPropertyChanged("NetworkItem");
            }
        }

        /// <summary>
        /// Input
        /// </summary>
        public ObservableCollection<InputItemViewModel> InputItems
        {
            get { return m_obcInputItems; }
            set
            {
                if (m_obcInputItems == value)
                    return;

                m_obcInputItems = value;
                OnPropertyChanged("InputItems");
            }
        }

        public INPUT_TYPE InputType
        {
            get { return Model.InputType; }
            set
            {
                Model.InputType = value;
                PostEvent(INPUT_CMD.SET_INPUT_TYPE, value);
            }
        }

        public String HDCPStatus
        {
            get { return EnumHelper.GetEnumDescription(Model.HDCPStatus); }
        }

        public Boolean IsDetected
        {
            get { return Model.IsDetected; }
        }

        /// <summary>
        /// Custom EDID
        /// </summary>
        public CustomEDIDViewModel CustomEDIDSetup
        {
            get { return Model.CustomEDIDSetup; }
        }

        /// <summary>
        /// EDID list
        /// </summary>
        public ObservableCollection<ComboBoxItem> EDIDCollection
        {
            get { return Model.EDIDCollection; }
            set { Model.EDIDCollection = value; }
        }

        /// <summary>
        /// Output
        /// </summary>
        public ObservableCollection<OutputItemViewModel> OutputItems
        {
            get { return m_obcOutputItems; }
            set
            {
                if (m_obcOutputItems == value)
                    return;

                m_obcOutputItems = value;
                OnPropertyChanged("OutputItems");
            }
        }

        public Boolean OSDDisplay
        {
            get { return Model.OSDDisplay; }
            set
            {
                Model.OSDDisplay = value;
                PostEvent(OUTPUT_CMD.SET_OSD_STATE, value);
            }
        }

        public OSD_MODE OSDDisplayMode
        {
            get { return (OSD_MODE)Model.OSDDisplayMode; }
            set
            {
                // The model stores the mode as Int32. It posts under the same SET_OSD_STATE key as
                // OSDDisplay, and only the value's type differs (OSD_MODE versus Boolean).
                Model.OSDDisplayMode = (Int32)value;
                PostEvent(OUTPUT_CMD.SET_OSD_STATE, value);
            }
        }

        public Boolean AudioMute
        {
            get { return Model.AudioMute; }
            set
            {
                Model.AudioMute = value;
                PostEvent(OUTPUT_CMD.SET_AUDIO_MUTE, value);
            }
        }

        public Int32 AudioVolume
        {
            get { return Model.AudioVolume; }
            set
            {
                Model.AudioVolume = value;
                // The model updates at every step. The post goes through OnValueChanged, so only
                // the last value survives while posting is switched off.
                OnValueChanged(OUTPUT_CMD.SET_AUDIO_VOLUME, value);
            }
        }

        public Int32 AudioDelay
        {
            get { return Model.AudioDelay; }
            set
            {
                Model.AudioDelay = value;
                OnValueChanged(OUTPUT_CMD.SET_AUDIO_DELAY, value);
            }
        }

        /// <summary>
        /// Trace: CanExecuteCommand runs with false. Volume is then set to 10, 20 and 30, and each
        /// value is only recorded. CanExecuteCommand then runs with true, and SET_AUDIO_VOLUME is
        /// posted once with 30.
        /// </summary>
        protected void OnValueChanged(Enum key, Int32 value)
        {
            if (!m_bCanExecute)
            {
                m_eLastKey = key;
                m_nLastValue = value;
                return;
            }

            // Before any value has been held the key is null, so switching posting on posts
            // nothing.
            if (key != null)
                PostEvent(key, value);
        }

        /// <summary>
        /// 拖拉功能，只開放上拉結束後執行
        /// </summary>
        public RelayCommand CanExecuteCommand
        {
            get
            {
                if (m_oCanExecuteCommand == null)
                {
                    m_oCanExecuteCommand = new RelayCommand();
                    m_oCanExecuteCommand.CanExecuteAction = (obj) =>
                    {
                        return true;
                    };

                    m_oCanExecuteCommand.ExecuteAction = (obj) =>
                    {
                        // The parameter comes from the view. Convert.ToBoolean turns a null
                        // parameter into false, which keeps values held back.
                        m_bCanExecute = Convert.ToBoolean(obj);
                        // Switching posting on sends the last held pair, even if that pair was
                        // already sent on an earlier switch.
                        OnValueChanged(m_eLastKey, m_nLastValue);
                    };
                }
                return m_oCanExecuteCommand;
            }
        }


        /// <summary>
        /// 自動開/關機時間設定
        /// </summary>
        public Int32 AutoPowerEnabled
        {
            // Inverted mapping: a model value of true reads as 0, and false reads as 1.
            get { return Convert.ToInt32(!Model.AutoPowerEnabled); }
            set
            {
                // For example, the view sets 1, bVal becomes false, and SET_AUTO_POWER_STATE is
                // posted with false.
                Boolean bVal = !Convert.ToBoolean(value);

                Model.AutoPowerEnabled = bVal;
                PostEvent(OUTPUT_CMD.SET_AUTO_POWER_STATE, bVal);
            }
        }

        public AutoPowerViewModel AutoPowerSetup
        {
            get { return Model.AutoPowerSetup; }
        }

        /// <summary>
        /// 系統相關指令
        /// </summary>
        public RelayCommand SystemCommand
        {
            get
            {
                if (m_oSystemCommand == null)
                {
                    m_oSystemCommand = new RelayCommand();
                    m_oSystemCommand.CanExecuteAction = (obj) =>
                    {
                        return true;
                    };

                    m_oSystemCommand.ExecuteAction = (obj) =>
                    {
                        if (obj == null)
                            return;

                        // Only a parameter of exactly type UI_CMD is acted on, and it is posted
                        // with the whole unit model; anything else is ignored.
                        if (typeof(UI_CMD) == obj.GetType())
                            PostEvent((UI_CMD)obj, Model);
                    };
                }
                return m_oSystemCommand;
            }
        }


        #endregion

        public UnitViewModel(DetailModel model)
        {
            m_oModel = new UnitModel(model);

            Initialize();
        }

        public UnitViewModel(Int32 index, CTRL_TYPE type, String content, DiscoveryInfo info = null)
        {
            m_oModel = new UnitModel(index, type, content, info);

            Initialize();
        }

        private void Initialize()
        {
            // Replaces any network item without raising PropertyChanged, since this runs inside
            // the constructor.
            m_vmNetworkItem = new NetworkViewModel(Model.NetworkItem);
            // The item counts are read once here; items the model adds later get no view model.
            for (Int32 i = 0; i < Model.InputItems.Count; i++)
            {
                m_obcInputItems.Add(new InputItemViewModel(Model.InputItems[i]));
            }

            for (Int32 i = 0; i < Model.OutputItems.Count; i++)
            {
                m_obcOutputItems.Add(new OutputItemViewModel(Model.OutputItems[i]));
            }

            // Model changes are re-raised from this view model, so properties that read through
            // Model refresh in the view.
            Model.PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// Only this unit's own subscription is removed; the item view models unsubscribe only in
        /// their finalizers.
        /// </summary>
        public void Dispose()
        {
            if (m_oModel != null)
            {
                Model.PropertyChanged -= OnPropertyChanged;
                m_oModel.Dispose();
            }
        }
    }


    /// <summary>
    /// Unit 裡的 Input Item
    /// </summary>
    public class InputItemViewModel : BaseViewModel
    {
        private InputItemModel m_oModel;

        private RelayCommand m_oSaveCommand;

        #region Property
        public InputItemModel Model
        {
            get
            {
                if (m_oModel == null)
                    m_oModel = new InputItemModel();

                return m_oModel;
            }
        }

        public Int32 Index
        {
            get { return Model.Index; }
        }

        public String ItemName
        {
            get
            {
                // An empty name is replaced in the model by the one-based index, so index 0
                // becomes "1".
                if (String.IsNullOrEmpty(Model.ItemName))
                    Model.ItemName = String.Format("{0}", Index + 1);

                return Model.ItemName;
            }
        }

        public Boolean IsDetected
        {
            get { return Model.IsDetected; }
        }

        public String HexColor
        {
            get
            {
                // Opaque light grey when nothing is detected, and opaque green when something is.
                if (!IsDetected)
                    return "#FFC8C8C8";
                else
                {
                    return "#FF00FF00";
                }
            }
        }

        public Int32 SelEDIDIndex
        {
            get { return Model.SelEDIDIndex; }
            set { Model.SelEDIDIndex = value; }
        }

        public HDCP_MODE HDCPMode
        {
            get { return Model.HDCPMode; }
            set { Model.HDCPMode = value; }
        }

        public RelayCommand SaveCommand
        {
            get
            {
                if (m_oSaveCommand == null)
                {
                    m_oSaveCommand = new RelayCommand();
                    m_oSaveCommand.CanExecuteAction = (obj) =>
                    {
                        return true;
                    };

                    m_oSaveCommand.ExecuteAction = (obj) =>
                    {
                        // Posts SAVE_INPUTS with this item's model, so the receiver knows which
                        // input to save.
                        PostEvent(UI_CMD.SAVE_INPUTS, Model);
                    };
                }
                return m_oSaveCommand;
            }
        }
        #endregion

        /// <summary>
        /// With a null model nothing is subscribed, and a model created later by the Model getter
        /// stays unsubscribed.
        /// </summary>
        public InputItemViewModel(InputItemModel model = null)
        {
            if ((m_oModel = model) != null)
                m_oModel.PropertyChanged += OnPropertyChanged;

        }

        /// <summary>
        /// Detaches from the item model so the model no longer refers back to this view model.
        /// </summary>
        ~InputItemViewModel()
        {
            if (m_oModel != null)
                m_oModel.PropertyChanged -= OnPropertyChanged;
        }
    }

    /// <summary>
    /// Unit 裡的 Output Item
    /// </summary>
    public class OutputItemViewModel : BaseViewModel
    {
        private OutputItemModel m_oModel;

        private RelayCommand m_oSaveCommand;

        #region Property
        public OutputItemModel Model
        {
            get
            {
                if (m_oModel == null)
                    m_oModel = new OutputItemModel();

                return m_oModel;
            }
        }

        public Int32 Index
        {
            get { return Model.Index; }
        }

        public String ItemName
        {
            get
            {
                if (String.IsNullOrEmpty(Model.ItemName))
                    Model.ItemName = Encoding.ASCII.GetString(new byte[] { (Byte)(Index + 65) });

                return Model.ItemName;
            }
        }

        public Boolean IsDetected
        {
            get { return Model.IsDetected; }
        }

        public String HexColor
        {
            get
            {
                if (!IsDetected)
                    return "#FFC8C8C8";
                else
                {
                    return "#FF00FF00";
                }
            }
        }

        public String HDCPStatus
        {
            get { return EnumHelper.GetEnumDescription(Model.HDCPStatus); }
        }

        public RelayCommand SaveCommand
        {
            get
            {
                if (m_oSaveCommand == null)
                {
                    m_oSaveCommand = new RelayCommand();
                    m_oSaveCommand.CanExecuteAction = (obj) =>
                    {
                        return true;
                    };

                    m_oSaveCommand.ExecuteAction = (obj) =>
                    {
                        // Posts SAVE_OUTPUTS with this item's model.
                        PostEvent(UI_CMD.SAVE_OUTPUTS, Model);
                    };
                }
                return m_oSaveCommand;
            }
        }
        #endregion

        public OutputItemViewModel(OutputItemModel model = null)
        {
            // As with inputs, only a model passed in here is subscribed to.
            if ((m_oModel = model) != null)
                m_oModel.PropertyChanged += OnPropertyChanged;
        }

        ~OutputItemViewModel()
        {
            if (m_oModel != null)
                m_oModel.PropertyChanged -= OnPropertyChanged;
        }
    }
}
