/*
 * Models one video wall unit: it owns a UnitCtrl connection, turns UI commands and value changes
 * from its layout, network, input and output child models into text commands, and parses the
 * unit's text replies back into bindable properties. Outgoing text is built by formatting an
 * enum's description with arguments. Replies arrive through OnReceiveMessage, are split into lines
 * and offered to a chain of Analyze parsers in a fixed order. On connecting, InitUnits marks in
 * m_dicInitStatus which reply bits are expected for each area, and each recognised reply sets its
 * bit, so IsInitFinished can compare what arrived with what was expected. A background loop treats
 * m_evSignal as a keep-alive, and m_listSendCommand lets CanChange skip the unit's echo of a value
 * this model just set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using ConnLib;
using ConnLib.Log;
using ConnLib.Param;
using DiscoveryLib;
using Utility;
using Common = Utility.Common;

namespace VideoWallApp
{
    /// <summary>
    /// Derives from BaseModel. The OnCommandReceived and OnValueChanged overrides here are also the
    /// handlers attached to every child model, so child events are handled by this class first and
    /// then passed on to the base.
    /// </summary>
    public class UnitModel : BaseModel
    {
        #region Properties

        /// <summary>
        /// Gates master-only work. Only a master unit marks the wall checksum bits in InitUnits and
        /// parses video wall lines in AnalyzeWallData. On other units the wall checksum stays 0, so
        /// IsInitFinished(WALL_STATUS) is true at once.
        /// </summary>
        public bool IsMaster { get; set; }
        /// <summary>
        /// Unit number sent as SET_UNIT_INDEX on each connection. It is taken from the discovery
        /// item's Id when there is one, and a master's "video wall unit index" reply can overwrite
        /// it.
        /// </summary>
        public int Index { get; private set; }
        /// <summary>
        /// Static, so one layout model is shared by every UnitModel. Each instance subscribes to it
        /// in Initialize, so a layout command or value change reaches the handlers of every
        /// undisposed instance, and each one sends over its own connection if it is connected.
        /// </summary>
        public static LayoutModel LayoutItem = new LayoutModel();
        /// <summary>
        /// Null when the unit was built without a discovery model, and again after Dispose.
        /// CtrlName, CtrlType and IsConnected fall back to defaults then, and SendCommand(string)
        /// returns early because IsConnected reads false.
        /// </summary>
        public UnitCtrl Ctrl { get; private set; }
        public string CtrlName
        {
            get { return Ctrl == null ? "Unknown" : Ctrl.strContent; }
        }

        public CTRL_TYPE CtrlType
        {
            get { return Ctrl == null ? CTRL_TYPE.TELNET : Ctrl.eType; }
        }

        public bool IsConnected
        {
            // The getter always asks Ctrl for the live state. The setter therefore ignores its
            // value and only raises a change notification, so bindings re-read the state.
            get
            {
                return Ctrl == null ? false : Ctrl.IsConnected;
            }
            set
            {             
                OnPropertyChanged("IsConnected");
            }
        }

        private string m_strModelName = string.Empty;
        public string ModelName
        {
            // Like the other reply-fed properties below, it notifies only when the value really
            // changes, so repeated identical reply lines cause no extra UI updates.
            get { return m_strModelName; }
            set
            {
                if (m_strModelName == value) return;
                m_strModelName = value;
                OnPropertyChanged("ModelName");
            }
        }

        private string m_strSerialNumber = string.Empty;
        public string SerialNumber
        {
            get { return m_strSerialNumber; }
            set
            {
                if (m_strSerialNumber == value) return;
                m_strSerialNumber = value;
                OnPropertyChanged("SerialNumber");
            }
        }

        private string m_strFwVersion = string.Empty;
        public string FwVersion
        {
            get { return m_strFwVersion; }
            set
            {
                if (m_strFwVersion == value) return;
                m_strFwVersion = value;
                OnPropertyChanged("FwVersion");
            }
        }

        private string m_strFwFile = string.Empty;
        public string FwFile
        {
            get { return m_strFwFile; }
            set
            {
                if (m_strFwFile == value) return;
                m_strFwFile = value;
                OnPropertyChanged("FwFile");
            }
        }

        /// <summary>
        /// Target of parsed network replies. Its CommandReceived and ValueChanged events are wired
        /// to this model in Initialize and unwired in Dispose.
        /// </summary>
        public NetworkModel NetworkItem = new NetworkModel();
        /// <summary>
        /// Input ports. Initialize adds a single item with index 1, and AnalyzeInputData maps a
        /// reply's 1-based "in N" to position N-1. With that single item, only port 1 resolves.
        /// </summary>
        public ObservableCollection<InputItemModel> InputItems = new ObservableCollection<InputItemModel>();
        INPUT_TYPE m_eInputType = INPUT_TYPE.HDMI;
        public INPUT_TYPE InputType
        {
            get { return m_eInputType; }
            set
            {
                if (m_eInputType == value) return;
                m_eInputType = value;
                OnPropertyChanged("InputType");
            }
        }

        HDCP_STATUS m_eHDCPStatus;
        /// <summary>
        /// Also notifies IsDetected, so views bound to the detection flag refresh whenever an HDCP
        /// status reply arrives.
        /// </summary>
        public HDCP_STATUS HDCPStatus
        {
            get { return m_eHDCPStatus; }
            set
            {
                if (m_eHDCPStatus == value) return;
                m_eHDCPStatus = value;
                OnPropertyChanged("HDCPStatus");
                OnPropertyChanged("IsDetected");
            }
        }

        /// <summary>
        /// True when at least one input item reports a detected signal. The setter stores nothing
        /// and only raises the notification, which is how AnalyzeInputData refreshes bindings after
        /// it changes an item.
        /// </summary>
        public bool IsDetected
        {
            get { return InputItems.Select(i => i.IsDetected).Contains(true); }
            set
            {
                OnPropertyChanged("IsDetected");
            }
        }

        /// <summary>
        /// The setter replaces the view model without raising a change notification.
        /// AnalyzeInputData reaches its custom items with the EDID number minus 7.
        /// </summary>
        CustomEDIDViewModel m_vmCustomEDIDSetup = new CustomEDIDViewModel(1);
        public CustomEDIDViewModel CustomEDIDSetup
        {
            get { return m_vmCustomEDIDSetup; }
            set
            {
                m_vmCustomEDIDSetup = value;
            }
        }

        /// <summary>
        /// Names of the selectable EDID entries. Initialize fills it from Param.EDID_DEFAULT_NAMES
        /// with Tag set to the 1-based position, and a reply naming EDID N renames entry N-1.
        /// </summary>
        ObservableCollection<ComboBoxItem> m_obcEDIDCollection = new ObservableCollection<ComboBoxItem>();
        public ObservableCollection<ComboBoxItem> EDIDCollection 
        {
            get { return m_obcEDIDCollection; }
            set
            {
                if (m_obcEDIDCollection == value) return;
                m_obcEDIDCollection = value;
                OnPropertyChanged("EDIDCollection");
            }
        }

        /// <summary>
        /// One output item for each value below AUDIO_VALUE.MAX_NUM, created in Initialize. Reply
        /// lines address them by letter, with "out a" at position 0.
        /// </summary>
        public ObservableCollection<OutputItemModel> OutputItems = new ObservableCollection<OutputItemModel>();
        bool m_bOSDDisplay;
        public bool OSDDisplay
        {
            get { return m_bOSDDisplay; }
            set
            {
                if (m_bOSDDisplay == value) return;
                m_bOSDDisplay = value;
                OnPropertyChanged("OSDDisplay");
            }
        }

        int m_nOSDDisplayMode;
        /// <summary>
        /// Holds the numeric value of the OSD_MODE parsed from the reply, not the reply text.
        /// </summary>
        public int OSDDisplayMode
        {
            get { return m_nOSDDisplayMode; }
            set
            {
                if (m_nOSDDisplayMode == value) return;
                m_nOSDDisplayMode = value;
                OnPropertyChanged("OSDDisplayMode");
            }
        }

        bool m_bAudioMute;
        public bool AudioMute
        {
            get { return m_bAudioMute; }
            set
            {
                if (m_bAudioMute == value) return;
                m_bAudioMute = value;
                OnPropertyChanged("AudioMute");
            }
        }

        int m_nAudioVolume;
        public int AudioVolume
        {
            get { return m_nAudioVolume; }
            set
            {
                if (m_nAudioVolume == value) return;
                m_nAudioVolume = value;
                OnPropertyChanged("AudioVolume");
            }
        }

        int m_nAudioDelay;
        public int AudioDelay
        {
            get { return m_nAudioDelay; }
            set
            {
                if (m_nAudioDelay == value) return;
                m_nAudioDelay = value;
                OnPropertyChanged("AudioDelay");
            }
        }

        bool m_bAutoPowerEnabled = false;
        public bool AutoPowerEnabled
        {
            get { return m_bAutoPowerEnabled; }
            set
            {
                if (m_bAutoPowerEnabled == value) return;
                m_bAutoPowerEnabled = value;
                OnPropertyChanged("AutoPowerEnabled");
            }
        }
        /// <summary>
        /// Null until InitUnits creates a fresh instance on each connection. AnalyzePowerConfigData
        /// and AnalyzeRS232ConfigData decline their lines while it is null. The setter raises no
        /// notification.
        /// </summary>
        AutoPowerViewModel m_vmAutoPowerSetup = null;
        public AutoPowerViewModel AutoPowerSetup
        {
            get { return m_vmAutoPowerSetup; }
            set
            {
                m_vmAutoPowerSetup = value;
            }
        }

        /// <summary>
        /// Discovery record the unit was built from, or null otherwise. On connect its Id refreshes
        /// Index, and its IsConnected flag mirrors this model's connection.
        /// </summary>
        public DetailModel DiscoveryItem { get; private set; }

        #endregion

        /// <summary>
        /// Keep-alive signal. It is set when a received message has at least one recognised line,
        /// and also to wake the detection loop when that loop is cancelled. As an AutoResetEvent,
        /// each Set releases one wait and then resets itself.
        /// </summary>
        AutoResetEvent m_evSignal = new AutoResetEvent(false);
        /// <summary>
        /// Holds one bitmask per INIT_STATUS key, where bit n stands for the command whose enum
        /// value is n (see EnumToBit). CHECKSUM keys hold the bits expected after connecting, and
        /// STATUS keys the bits that replies have set. Keys exist only after the first ResetStatus.
        /// </summary>
        Dictionary<INIT_STATUS, int> m_dicInitStatus = new Dictionary<INIT_STATUS, int>();
        /// <summary>
        /// Remembers sent commands with their formatted text, so CanChange can recognise the unit
        /// echoing a value this model just set.
        /// </summary>
        List<KeyValuePair<Enum, string>> m_listSendCommand = new List<KeyValuePair<Enum,string>>();
        /// <summary>
        /// Cancellation source of the current keep-alive loop. It is replaced on every connection
        /// and cancelled on the next connect-state change or in Dispose.
        /// </summary>
        CancellationTokenSource m_ctsDetecting;
        Task m_taskDetecting;

        #region Constructors

        /// <summary>
        /// Builds a unit from a discovery record: the record's Id becomes Index, and its type
        /// decides how the UnitCtrl is addressed. Without a record no UnitCtrl is created, so the
        /// model can neither connect nor send.
        /// </summary>
        public UnitModel(DetailModel model = null)
        {
            if (model != null)
            {
                DiscoveryItem = model;
                Index = model.Id;
                // Telnet units are reached by IP address, serial ones by their port name.
                if (model.Type == CTRL_TYPE.TELNET)
                    Ctrl = new UnitCtrl(model.Type, model.DetailInfo.sIpAddr);
                else
                    Ctrl = new UnitCtrl(model.Type, model.Content);
                Initialize(model.DetailInfo);
            }
            else
                Initialize();
        }

        /// <summary>
        /// Builds a unit straight from a control type and the address or port text handed to
        /// UnitCtrl, without a discovery record.
        /// </summary>
        public UnitModel(int index, CTRL_TYPE type, string content, DiscoveryInfo info = null)
        {
            Index = index;
            Ctrl = new UnitCtrl(type, content);
            Initialize(info);
        }

        #endregion

        private void Initialize(DiscoveryInfo info)
        {
            // Both constructors that create a control end up here, with the same setup as the
            // parameterless Initialize.
            Initialize();
        }

        /// <summary>
        /// 初始化事件
        /// </summary>
        private void Initialize()
        {
            // Connection events are wired only when a control exists. Dispose unwires the same
            // three handlers.
            if (Ctrl != null)
            {
                Ctrl.ConnectState += OnConnectState;
                Ctrl.ReceiveMessage += OnReceiveMessage;
                Ctrl.OccurError += OnOccurError;
            }

            // Tag is computed before the Add, so the first name gets Tag 1 and the second Tag 2,
            // giving 1-based EDID numbers.
            foreach (string content in Param.EDID_DEFAULT_NAMES)
                EDIDCollection.Add(new ComboBoxItem
                {
                    Content = content,
                    Tag = EDIDCollection.Count + 1
                });

            // LayoutItem is static, so every instance adds its own handler to the shared model,
            // and Dispose removes it again.
            LayoutItem.CommandReceived += OnCommandReceived;
            LayoutItem.ValueChanged += OnValueChanged;
            NetworkItem.CommandReceived += OnCommandReceived;
            NetworkItem.ValueChanged += OnValueChanged;
            // The collection handlers are attached before the default items are added. The adds
            // below therefore raise CollectionChanged, and each new item gets this model's
            // handlers.
            InputItems.CollectionChanged += Items_CollectionChanged;
            OutputItems.CollectionChanged += Items_CollectionChanged;

            InputItems.Add(new InputItemModel(1, "HDMI"));
            for (int n = 0; n < (int)AUDIO_VALUE.MAX_NUM; n++)
                OutputItems.Add(new OutputItemModel(n));
        }

        /// <summary>
        /// Keeps child event wiring in step with the collections. Added items get this model's
        /// command and value handlers, and removed items lose them and are disposed. Every item
        /// must derive from BaseModel, or the cast in the loop throws. Dispose removes items one at
        /// a time, so each removal arrives here as OldItems.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (BaseModel item in e.NewItems)
                {
                    item.CommandReceived += OnCommandReceived;
                    item.ValueChanged += OnValueChanged;
                }
            if (e.OldItems != null)
                foreach (BaseModel item in e.OldItems)
                {
                    item.CommandReceived -= OnCommandReceived;
                    item.ValueChanged -= OnValueChanged;
                    item.Dispose();
                }
        }

        #region Functions

        /// <summary>
        /// Zero-based lookup that returns null instead of throwing for an index outside the
        /// collection. The reply parsers use the null to decline unknown port numbers.
        /// </summary>
        public InputItemModel GetInputItemModel(int index)
        {
            if (0 <= index && index < InputItems.Count)
                return InputItems[index];
            return null;
        }

        public OutputItemModel GetOutputItemModel(int index)
        {
            if (0 <= index && index < OutputItems.Count)
                return OutputItems[index];
            return null;
        }

        public void SendCommand(string command)
        {
            // Empty text, or anything sent while disconnected, is dropped without an error.
            // Otherwise the text is echoed to the debug window if one is open, then handed to the
            // control.
            if (string.IsNullOrEmpty(command) || !IsConnected) return;
            if (DebugWindow.DebugInfo != null)
                DebugWindow.DebugInfo.OnReceiveMessage(this, command);
            Ctrl.SendCommand(command);
        }

        public void SendCommand(Enum command, params object[] args)
        {
            // The enum's description acts as a format string. For example, a description with {0}
            // and {1} and arguments 3 and 2 yields text with 3 and 2 filled in. Only input
            // commands ranked after SET_INPUT_TYPE and output commands ranked after
            // SET_AUDIO_VOLUME are remembered for CanChange. The entry is added before the
            // connection check in SendCommand(string).
            string msg = string.Format(command.GetEnumDescription(), args);
            if ((command.GetType() == typeof(INPUT_CMD) && INPUT_CMD.SET_INPUT_TYPE < (INPUT_CMD)command) ||
                (command.GetType() == typeof(OUTPUT_CMD) && OUTPUT_CMD.SET_AUDIO_VOLUME < (OUTPUT_CMD)command))
                m_listSendCommand.Add(new KeyValuePair<Enum, string>(command, msg));
            SendCommand(msg);
        }

        public void ConnectUnit(bool connection)
        {
            // Ignored when there is no control. Otherwise it clears all init bits, blocks the
            // calling thread for half a second, then connects or disconnects. Because ResetStatus
            // runs first, IsInitFinished reports false until the new session's InitUnits and
            // replies set bits again.
            if (Ctrl == null) return;
            ResetStatus();
            System.Threading.Thread.Sleep(500);
            if (connection)
                Ctrl.Connect();
            else
                Ctrl.Disconnect();
        }

        private void OnConnectState(object sender, bool connection)
        {
            // A running keep-alive loop is cancelled and then woken through the event, so it
            // reaches its token check and ends instead of sitting out its 5 or 3 second wait.
            if (m_taskDetecting != null)
            {
                m_ctsDetecting.Cancel();
                m_evSignal.Set();
                m_taskDetecting = null;
            }

            // The setter ignores the value; this only republishes the IsConnected notification.
            IsConnected = connection;
            if (DiscoveryItem != null) DiscoveryItem.IsConnected = connection;
            if (connection)
                InitUnits();

            // Posted for both connect and disconnect, carrying CONNECT and the new state.
            EventManager.Singleton.PostEvent(EventManager.EVENT_ID.UPDATE_STATE, new object[] { UI_CMD.CONNECT, connection });
        }

        /// <summary>
        /// 讀取機台設定值
        /// <para>連線時先讀取重要參數, 其餘延後讀取.</para>
        /// </summary>
        private void InitUnits()
        {
            // A new auto power view model for each connection, so values parsed in an earlier
            // session are dropped before new replies fill it.
            AutoPowerSetup = new AutoPowerViewModel();
            if (DiscoveryItem != null)
                Index = DiscoveryItem.Id;
            // Sends the unit its index first, then marks INIT_STARTED so
            // IsInitFinished(INIT_STARTED) becomes true.
            SendCommand(WALL_CMD.SET_UNIT_INDEX, Index);
            SetStatus(INIT_STATUS.INIT_STARTED, INIT_STATUS.INIT_STARTED);

            // These helpers for system, network, input, output and, on a master, layout send
            // nothing. They only set the expected bits in the CHECKSUM keys, and the STATUS bits
            // follow as AnalyzeData recognises reply lines.
            GetSystemSettings();
            GetNetworkSettings();
            GetInputSettings();
            GetOutputSettings();
            if (IsMaster)
                GetLayoutSettings();

            // The machine status query, plus the auto power and RS232 queries in
            // GetAutoPowerSettings, are the queries sent while settings load.
            SendCommand(SYSTEM_CMD.GET_MACHINE_STATUS);
            GetAutoPowerSettings();
            m_ctsDetecting = new CancellationTokenSource();
            // The loop keeps its own token, so a later connection's new source does not revive it.
            var token = m_ctsDetecting.Token;
            // Keep-alive loop in a task. If no recognised reply sets the event within 5 s, it
            // sends GET_DEVICE_ACTIVE and allows 3 s more. A "device activated" reply or any other
            // recognised line satisfies the wait. If none comes, ShowMessage disconnects the unit
            // and posts a message. The token is checked only at the top of each pass, which is why
            // cancelling is paired with m_evSignal.Set().
            m_taskDetecting = Task.Factory.StartNew(() =>
                {
                    while (true)
                    {
                        if (token.IsCancellationRequested)
                            break;

                        if (!m_evSignal.WaitOne(5000))
                        {
                            SendCommand(SYSTEM_CMD.GET_DEVICE_ACTIVE);
                            if (!m_evSignal.WaitOne(3000))
                                ShowMessage(UI_CMD.UNIT_DISCONNECT);
                        }
                    }
                }
            , token);
        }

        private void ResetStatus()
        {
            // Sets every INIT_STATUS key to 0 and adds any missing key. After the first call the
            // dictionary holds all keys, so IsInitFinished can index the paired keys directly.
            foreach (INIT_STATUS item in Enum.GetValues(typeof(INIT_STATUS)))
            {
                if (m_dicInitStatus.ContainsKey(item))
                    m_dicInitStatus[item] = 0;
                else
                    m_dicInitStatus.Add(item, 0);
            }
        }

        /// <summary>
        /// 設定讀取完成的項目
        /// </summary>
        private void SetStatus(INIT_STATUS key, Enum value)
        {
            // ORs in the value's bit, and skips a key that ResetStatus has not yet created. For
            // example, INPUT_STATUS at 0b0001 and a value numbered 2 gives 0b0101. Setting the
            // same bit twice changes nothing.
            if (m_dicInitStatus.ContainsKey(key))
                m_dicInitStatus[key] |= EnumToBit(value);
            // Raised even when no bit changed, so anything bound to IsReady re-evaluates after
            // every recognised reply.
            OnPropertyChanged("IsReady");
        }

        /// <summary>
        /// 查詢機台是否已連結且已讀取所有設定值
        /// </summary>
        public bool IsInitFinished(INIT_STATUS key)
        {
            // Before the first ResetStatus no key exists, so every query returns false.
            if (!m_dicInitStatus.ContainsKey(key))
                return false;

            // Each area pairs a STATUS mask with a CHECKSUM mask and is complete when every
            // expected bit has arrived. For example, checksum 0b0110 with status 0b0010 ANDs to
            // 0b0010, which is not equal, so false. Once status is 0b0110 or 0b1110 the result
            // equals the checksum, so true. Extra status bits are harmless, and a zero checksum is
            // always complete.
            switch (key)
            {
                case INIT_STATUS.SYSTEM_STATUS:
                case INIT_STATUS.SYSTEM_CHECKSUM:
                    return (m_dicInitStatus[INIT_STATUS.SYSTEM_STATUS] & m_dicInitStatus[INIT_STATUS.SYSTEM_CHECKSUM]) == m_dicInitStatus[INIT_STATUS.SYSTEM_CHECKSUM];

                case INIT_STATUS.NETWORK_STATUS:
                case INIT_STATUS.NETWORK_CHECKSUM:
                    return (m_dicInitStatus[INIT_STATUS.NETWORK_STATUS] & m_dicInitStatus[INIT_STATUS.NETWORK_CHECKSUM]) == m_dicInitStatus[INIT_STATUS.NETWORK_CHECKSUM];

                case INIT_STATUS.INPUT_STATUS:
                case INIT_STATUS.INPUT_CHECKSUM:
                    return (m_dicInitStatus[INIT_STATUS.INPUT_STATUS] & m_dicInitStatus[INIT_STATUS.INPUT_CHECKSUM]) == m_dicInitStatus[INIT_STATUS.INPUT_CHECKSUM];

                case INIT_STATUS.OUTPUT_STATUS:
                case INIT_STATUS.OUTPUT_CHECKSUM:
                    return (m_dicInitStatus[INIT_STATUS.OUTPUT_STATUS] & m_dicInitStatus[INIT_STATUS.OUTPUT_CHECKSUM]) == m_dicInitStatus[INIT_STATUS.OUTPUT_CHECKSUM];

                case INIT_STATUS.WALL_STATUS:
                case INIT_STATUS.WALL_CHECKSUM:
                    return (m_dicInitStatus[INIT_STATUS.WALL_STATUS] & m_dicInitStatus[INIT_STATUS.WALL_CHECKSUM]) == m_dicInitStatus[INIT_STATUS.WALL_CHECKSUM];

                case INIT_STATUS.INIT_STARTED:
                    return m_dicInitStatus[INIT_STATUS.INIT_STARTED] != 0;

                case INIT_STATUS.INIT_FINISHED:
                    // Combines the started flag with all five areas. The non-short-circuit &
                    // evaluates every call, but gives the same result as &&.
                    return IsInitFinished(INIT_STATUS.INIT_STARTED) &
                        IsInitFinished(INIT_STATUS.SYSTEM_STATUS) &
                        IsInitFinished(INIT_STATUS.NETWORK_STATUS) &
                        IsInitFinished(INIT_STATUS.INPUT_STATUS) &
                        IsInitFinished(INIT_STATUS.OUTPUT_STATUS) &
                        IsInitFinished(INIT_STATUS.WALL_STATUS);

                default:
                    return false;
            }
        }

        /// <summary>
        /// 機台已連線時送出指令後接收到的回報
        /// </summary>
        private void OnReceiveMessage(object sender, string msg)
        {
            // Splits the message on CR and LF, trims each piece and offers it to AnalyzeData. The
            // keep-alive event is set once if any line was recognised, so a message made only of
            // unknown lines does not count as a sign of life.
            if (string.IsNullOrEmpty(msg)) return;
            if (DebugWindow.DebugInfo != null)
                DebugWindow.DebugInfo.OnReceiveMessage(sender, msg);

            bool isReceived = false;
            string[] datas = Common.SplitString(msg, new char[] { '\r', '\n' });
            foreach (string item in datas)
            {
                msg = item.Trim(new char[] { '\r', '\n', ' ' });
                isReceived |= AnalyzeData(msg);
            }
            if (isReceived)
                m_evSignal.Set();
        }

        private void OnOccurError(object sender, string error)
        {
            ConnectUnit(false);
            EventManager.Singleton.PostEvent(EventManager.EVENT_ID.SHOW_MESSAGE, new object[] { error });
        }

        private bool AnalyzeData(string data)
        {
            // Only "device activated" and lines containing "status" get further. The others go
            // through the parsers in a fixed order and stop at the first that accepts the line.
            // Order matters because the tests are substring checks. RS232 config runs before power
            // config because a line with "power rs232" and "data bits" also has "power" and
            // "data". A "power timeout" line contains "out" but has no "out" token, so the output
            // parser declines it.
            if (string.IsNullOrEmpty(data)) return false;
            if (data.Contains("device activated")) return true;

            if (!data.Contains("status")) return false;

            bool isReceived = AnalyzeSystemData(data);
            if (!isReceived)
                isReceived = AnalyzeNetworkData(data);
            if (!isReceived)
                isReceived = AnalyzeOutputData(data);
            if (!isReceived)
                isReceived = AnalyzeInputData(data);
            if (!isReceived)
                isReceived = AnalyzeRS232ConfigData(data);
            if (!isReceived)
                isReceived = AnalyzePowerConfigData(data);
            if (!isReceived)
                isReceived = AnalyzeWallData(data);
            return isReceived;
        }

        private bool AnalyzeSystemData(string data)
        {
            SYSTEM_CMD eCmd = SYSTEM_CMD.NONE;
            try
            {
                // The last space-separated token is the value. A line that matches a query sets
                // that query's bit in SYSTEM_STATUS. The disconnect and mask lines are accepted
                // too and record NONE's bit.
                string strValue = data.Split(' ').LastOrDefault();

                if (data.Contains("disconnect"))
                {
                    // A reported disconnect goes through ShowMessage, which disconnects and posts
                    // the disconnect message.
                    ShowMessage(UI_CMD.UNIT_DISCONNECT);
                }
                else if (data.Contains("fac model name"))
                {
                    ModelName = strValue;
                    eCmd = SYSTEM_CMD.GET_MODEL_NAME;
                }
                else if (data.Contains("fac sn"))
                {
                    SerialNumber = strValue;
                    eCmd = SYSTEM_CMD.GET_SERIAL_NUM;
                }
                else if (data.Contains("fw version"))
                {
                    FwVersion = strValue;
                    eCmd = SYSTEM_CMD.GET_FW_VER;
                }
                else if (data.Contains("update mcu") || data.Contains("factory default"))
                {
                    // The mask is posted as shown (true) until the line also contains "finished".
                    EventManager.Singleton.PostEvent(EventManager.EVENT_ID.SHOW_MASK, new object[] { !data.Contains("finished") });
                }
                else
                    return false;
            }
            catch (Exception err)
            {
                PrintLog.Log("Exception: {0}", err.Message);
                return false;
            }
            SetStatus(INIT_STATUS.SYSTEM_STATUS, eCmd);
            return true;
        }

        private bool AnalyzeNetworkData(string data)
        {
            NETWORK_CMD eCmd = NETWORK_CMD.NONE;
            try
            {
                string strValue = data.Split(' ').LastOrDefault();

                if (data.Contains("mac addr"))
                {
                    // MAC addresses are stored in upper case whatever case the unit reports.
                    NetworkItem.MACAddress = strValue.ToUpper();
                    eCmd = NETWORK_CMD.GET_MAC_ADDR;
                }
                else if (data.Contains("ip mode"))
                {
                    // The mode is 1 when the value is exactly "dhcp" and 0 otherwise, which
                    // matches the 0 = static test in SetNetworkSettings.
                    NetworkItem.IPMode = Convert.ToInt32(strValue.Equals("dhcp"));
                    eCmd = NETWORK_CMD.GET_IP_MODE;
                }
                else if (data.Contains("static ipaddr"))
                {
                }
                else if (data.Contains("ipaddr"))
                {
                    // Reached only by address lines without "static ipaddr". That test comes first
                    // and accepts its lines without storing anything.
                    NetworkItem.IPAddress = strValue;
                    eCmd = NETWORK_CMD.GET_IP_ADDR;
                }
                else if (data.Contains("netmask"))
                {
                    NetworkItem.Subnet = strValue;
                    eCmd = NETWORK_CMD.GET_SUBNET;
                }
                else if (data.Contains("gateway"))
                {
                    NetworkItem.Gateway = strValue;
                    eCmd = NETWORK_CMD.GET_GATEWAY;
                }
                else
                    return false;
            }
            catch (Exception err)
            {
                PrintLog.Log("Exception: {0}", err.Message);
                return false;
            }
            SetStatus(INIT_STATUS.NETWORK_STATUS, eCmd);
            return true;
        }

        private bool AnalyzeWallData(string data)
        {
            // Non-master units decline wall lines here, so these lines end as unrecognised.
            if (!IsMaster) return false;

            WALL_CMD eCmd = WALL_CMD.NONE;
            try
            {
                string[] arrData = data.Split(' ');
                string strValue = arrData.LastOrDefault();

                if (data.Contains("video wall unit index"))
                {
                    Index = Convert.ToInt32(strValue);
                    eCmd = WALL_CMD.GET_UNIT_INDEX;
                }
                else if (data.Contains("video wall layout"))
                {
                    if(arrData.Length < 2 )
                        return false;
                    int layoutIdx = arrData.Length - 1;
                    // The last two tokens form the layout text: a line ending in "3 2" becomes
                    // "3x2" for QuickSelection.
                    string strLayout = string.Format("{0}x{1}", arrData[layoutIdx - 1], arrData[layoutIdx]);

                    LayoutItem.QuickSelection(strLayout);
                    eCmd = WALL_CMD.GET_LAYOUT;
                }
                else if (data.Contains("video wall h bezel"))
                {
                    LayoutItem.BezelH = Convert.ToInt32(strValue);
                    eCmd = WALL_CMD.GET_BEZEL_HORIZ;
                }
                else if (data.Contains("video wall v bezel"))
                {
                    LayoutItem.BezelV = Convert.ToInt32(strValue);
                    eCmd = WALL_CMD.GET_BEZEL_VERT;
                }
                else if (data.Contains("video wall bezel mode"))
                {
                    LayoutItem.BezelEnabled = ConvertEx.SwitchToBool(strValue);
                    eCmd = WALL_CMD.GET_BEZEL_STATE;
                }
                else
                    return false;
            }
            catch (Exception err)
            {
                PrintLog.Log("Exception: {0}", err.Message);
                return false;
            }
            SetStatus(INIT_STATUS.WALL_STATUS, eCmd);
            return true;
        }

        private bool AnalyzeInputData(string data)
        {
            INPUT_CMD eCmd = INPUT_CMD.NONE;
            try
            {
                string[] arrData = data.Split(' ');
                string strValue = arrData.LastOrDefault();

                if (data.Contains("route"))
                {
                    // A route line is applied unless CanChange matches it to a remembered
                    // SET_INPUT_TYPE. Each applied change is followed by an HDCP status query. A
                    // skipped echo still counts as recognised, with NONE recorded as the bit.
                    if (CanChange(INPUT_CMD.SET_INPUT_TYPE, strValue))
                    {
                        InputType = (INPUT_TYPE)Convert.ToInt32(strValue);
                        SendCommand(INPUT_CMD.GET_HDCP_STATUS);
                        eCmd = INPUT_CMD.GET_INPUT_TYPE;
                    }
                }
                else if (data.Contains("hdcp status"))
                {
                    // Any line with "hdcp status" that the output parser did not take lands here,
                    // before the per-port "in" branch is tried.
                    HDCPStatus = (HDCP_STATUS)Convert.ToInt32(strValue);
                    eCmd = INPUT_CMD.GET_HDCP_STATUS;
                }
                else if (data.Contains("in"))
                {
                    // The port number is the token right after a standalone "in" token. Lines
                    // where "in" only appears inside words such as "index" have no such token and
                    // are declined.
                    int index = Array.IndexOf(arrData, "in");
                    if (0 > index) return false;
                    // Example: tokens "in", "1", …, "sync", "status", "1" give id 1, look up
                    // InputItems[0] and mark it detected.
                    int id = Convert.ToInt32(arrData[index + 1]);
                    InputItemModel item = GetInputItemModel(id - 1);
                    if (item == null) return false;

                    if (data.Contains("sync status"))
                    {
                        item.IsDetected = Convert.ToBoolean(Convert.ToInt32(strValue));
                        // The IsDetected setter stores nothing; assigning to it only raises the
                        // notification so the combined flag is re-read.
                        IsDetected = item.IsDetected;
                        eCmd = INPUT_CMD.GET_INPUT_STATE;
                    }
                    else if (data.Contains("edid"))
                    {
                        // The reply is compared, through CanChange, with a SET_EDID_HDCP built
                        // from the port, the reported EDID number and the item's current HDCP
                        // mode. That is the same argument order SAVE_INPUTS sends. The stored
                        // index is zero-based, so EDID 3 becomes SelEDIDIndex 2.
                        if (CanChange(INPUT_CMD.SET_EDID_HDCP, id, strValue, Convert.ToInt32(item.HDCPMode)))
                        {
                            item.SelEDIDIndex = Convert.ToInt32(strValue) - 1;
                            eCmd = INPUT_CMD.GET_EDID_MODE;
                        }
                    }
                    else if (data.Contains("hdcp mode"))
                    {
                        // Mirrors the EDID case: the item's current EDID number (SelEDIDIndex + 1)
                        // and the reported mode are compared with a remembered SET_EDID_HDCP.
                        if (CanChange(INPUT_CMD.SET_EDID_HDCP, id, item.SelEDIDIndex + 1, strValue))
                        {
                            item.HDCPMode = (HDCP_MODE)Convert.ToInt32(strValue);                            
                            eCmd = INPUT_CMD.GET_HDCP_MODE;
                        }                         
                    }
                    else
                        return false;
                }
                else if (data.Contains("edid"))
                {
                    //x edid 7 name XXXX - Customed EDID
                    //edid 7 name XXXX - read from osd menu
                    int nameIndex = Array.IndexOf(arrData, "name");
                    if (0 > nameIndex) return false;
                    // The EDID number is the token before "name", and the name is every later
                    // token rejoined with single spaces. For tokens "8", "name", "A", "B" the id
                    // is 8 and the name "A B". That updates EDIDCollection[7] and
                    // CustomEDIDItems[1], since the custom list starts at EDID 7.
                    int id = Convert.ToInt32(arrData[nameIndex - 1]);
                    string name = string.Join(" ", arrData.Skip(nameIndex + 1));
                    if (CanChange(INPUT_CMD.SET_EDID_NAME, id, name))
                    {
                        EDIDCollection[id - 1].Content = name;
                        CustomEDIDSetup.CustomEDIDItems[id - 7].CustomName = name;
                        eCmd = INPUT_CMD.GET_EDID_NAME;
                    }
                }
                else
                    return false;
            }
            catch (Exception err)
            {
                PrintLog.Log("Exception: {0}", err.Message);
                return false;
            }
            SetStatus(INIT_STATUS.INPUT_STATUS, eCmd);
            return true;
        }

        private bool AnalyzeOutputData(string data)
        {
            OUTPUT_CMD eCmd = OUTPUT_CMD.NONE;
            try
            {
                string[] arrData = data.Split(' ');
                string strValue = arrData.LastOrDefault();

                if (data.Contains("osd info display"))
                {
                    OSD_MODE eValue = OSD_MODE.OFF;
                    // The value token must parse as an OSD_MODE, or the line is declined. The
                    // property then stores that enum's number.
                    if(!EnumHelper.EnumTryParse(strValue, ref eValue))
                        return false;
                    if (CanChange(OUTPUT_CMD.SET_OSD_STATE, strValue))
                    {
                        OSDDisplayMode = Convert.ToInt32(eValue);
                        eCmd = OUTPUT_CMD.GET_OSD_STATE;
                    }
                }
                else if (data.Contains("mute"))
                {
                    // Mute is tested before volume, so a line mentioning both is read as a mute
                    // line.
                    if (CanChange(OUTPUT_CMD.SET_AUDIO_MUTE, strValue))
                    {
                        AudioMute = ConvertEx.SwitchToBool(strValue);
                        eCmd = OUTPUT_CMD.GET_AUDIO_MUTE;
                    }
                }
                else if (data.Contains("volume"))
                {
                    if (CanChange(OUTPUT_CMD.SET_AUDIO_VOLUME, strValue))
                    {
                        AudioVolume = Convert.ToInt32(strValue);
                        eCmd = OUTPUT_CMD.GET_AUDIO_VOLUME;
                    }
                }
                else if (data.Contains("power supply"))
                {
                    // "power supply" lines are taken here, before the power config parser sees
                    // them.
                    if (CanChange(OUTPUT_CMD.SET_AUTO_POWER_STATE, strValue))
                    {
                        AutoPowerEnabled = ConvertEx.SwitchToBool(strValue);
                        eCmd = OUTPUT_CMD.GET_AUTO_POWER_STATE;
                    }
                }
                else if (data.Contains("out"))
                {
                    //filter missing field
                    int index = Array.IndexOf(arrData, "out");
                    if (0 > index) return false;
                    // The port letter's ASCII code minus 'a' gives a zero-based index: "out a" is
                    // 0 and "out b" is 1. Only the first character counts, and a letter past the
                    // last output makes the lookup return null, so the line is declined.
                    int id = Encoding.ASCII.GetBytes(arrData[index + 1])[0] - 'a';
                    OutputItemModel item = GetOutputItemModel(id);
                    if (item == null) return false;

                    if (data.Contains("sync status"))
                    {
                        item.IsDetected = Convert.ToBoolean(Convert.ToInt32(strValue));
                        eCmd = OUTPUT_CMD.GET_OUTPUT_STATE;
                    }
                    else if (data.Contains("hdcp status"))
                    {
                        item.HDCPStatus = (HDCP_STATUS)Convert.ToInt32(strValue);
                        eCmd = OUTPUT_CMD.GET_HDCP_STATUS;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            catch (Exception err)
            {
                PrintLog.Log("Exception: {0}", err.Message);
                return false;
            }
            SetStatus(INIT_STATUS.OUTPUT_STATUS, eCmd);
            return true;
        }

        private bool AnalyzePowerConfigData(string data)
        {
            try
            {
                string[] arrData = data.Split(' ');
                string strValue = arrData.LastOrDefault();

                // Accepted lines write straight into AutoPowerSetup and set no init bits.
                if (AutoPowerSetup == null) return false;

                if (data.Contains("power timeout"))
                {
                    AutoPowerSetup.Timeout = strValue;
                }
                else if (data.Contains("turn off"))
                {
                    AutoPowerSetup.TurnOff = ConvertEx.SwitchToBool(strValue);
                }
                else if (data.Contains("power") && data.Contains("data"))
                {
                    // Command lines are read by position. The token after "power" picks the on or
                    // off command, and the token before it picks CEC or RS232. For RS232 the token
                    // two after "power" picks hex or ascii. All tokens after "data" form the
                    // command text.
                    int index = Array.IndexOf(arrData, "data");
                    string subData = string.Join(" ", arrData.Skip(index + 1));
                    index = Array.IndexOf(arrData, "power");
                    bool off = string.Equals(arrData[index + 1], "off");
                    bool on = string.Equals(arrData[index + 1], "on");
                    AutoPowerCmdViewModel command = off ? AutoPowerSetup.PowerOffCmd : (on ? AutoPowerSetup.PowerOnCmd : null);
                    if (command == null) return false;

                    bool isCEC = string.Equals(arrData[index - 1], "cec");
                    bool isRS232 = string.Equals(arrData[index - 1], "rs232");
                    if (isCEC)
                    {
                        command.SelCtrlType = POWER_CTRL_TYPE.CEC;
                        command.UseHex = true;
                        //CEC指令替換分隔符號
                        command.Command = subData.Replace(',', ' ');
                    }
                    else if (isRS232)
                    {
                        bool isRS232Hex = string.Equals(arrData[index + 2], "hex");
                        bool isRS232Ascii = string.Equals(arrData[index + 2], "ascii");
                        if (isRS232Hex)
                        {
                            command.SelCtrlType = POWER_CTRL_TYPE.RS232;
                            command.UseHex = true;
                            // Hex commands turn comma-separated bytes into space-separated ones,
                            // as the CEC form does.
                            command.Command = subData.Replace(',', ' ');
                        }
                        else if (isRS232Ascii)
                        {
                            command.SelCtrlType = POWER_CTRL_TYPE.RS232;
                            command.UseAscii = true;
                            // ASCII commands keep their text unchanged, commas included.
                            command.Command = subData;
                        }
                        else
                            return false;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            catch (Exception err)
            {
                PrintLog.Log("Exception: {0}", err.Message);
                return false;
            }
            return true;
        }

        private bool AnalyzeRS232ConfigData(string data)
        {
            try
            {
                string strValue = data.Split(' ').LastOrDefault();
                if (AutoPowerSetup == null) return false;
                if (data.Contains("auto power rs232"))
                {
                    int nValue = Convert.ToInt32(strValue) - 1;// 1 index is specified as CEC
                    RS232ViewModel rs232Setup = AutoPowerSetup.RS232Setup;
                    if (rs232Setup == null) return false;
                    // Each setting is stored as a zero-based selection, so a reported 3 becomes 2.
                    // SAVE_RS232_CONFIG adds the 1 back when sending.
                    if (data.Contains("baud rate"))
                        rs232Setup.SelBaudRate = nValue;
                    else if (data.Contains("data bits"))
                        rs232Setup.SelDataBits = nValue;
                    else if (data.Contains("parity"))
                        rs232Setup.SelParity = nValue;
                    else if (data.Contains("stop bits"))
                        rs232Setup.SelStopBits = nValue;
                    else if (data.Contains("terminator"))
                        rs232Setup.SelTerminator = nValue;
                    else
                        return false;
                }
                else
                    return false;
            }
            catch (Exception err)
            {
                PrintLog.Log("Exception: {0}", err.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 比對來自外部或程式自行送出的指令, 如果相同則不進行事件
        /// </summary>
        private bool CanChange(Enum command, params object[] args)
        {
            // With nothing remembered for the command, the change is always allowed.
            if (m_listSendCommand.Count() == 0)
                return true;

            var result = m_listSendCommand.Where(o => o.Key.Equals(command));
            if (result.Count() == 0)
                return true;

            // Only the first remembered entry for this command is compared, against the reply
            // rebuilt from the same description. If they are equal, the entry is consumed and
            // false returned, so one echo is skipped once. A different value leaves the entry and
            // returns true. Arguments must format the same as when sent; an int 2 and a string "2"
            // both format as 2.
            string msg = string.Format(command.GetEnumDescription(), args);
            var first = result.First();
            bool same = first.Value.Equals(msg);
            if (same)
                m_listSendCommand.Remove(first);
            return !same;
        }

        private void ShowMessage(UI_CMD cmd)
        {
            // Runs after every command in OnCommandReceived but acts on few. A unit disconnect
            // always disconnects and reports. Over Telnet, firmware update, factory reset and EDID
            // upload disconnect and add the reconnect text, with INSERT_USB text first for
            // firmware and EDID. Over other links, firmware and EDID only post the INSERT_USB
            // text. Other commands return with no message.
            string msg = string.Empty;
            if (UI_CMD.UNIT_DISCONNECT == cmd)
            {
                msg += string.Format(Message.UNIT_DISCONNECTED, CtrlName);
                ConnectUnit(false);
                // Another half-second block on the calling thread, on top of the one inside
                // ConnectUnit, before the message is posted.
                System.Threading.Thread.Sleep(500);
            }
            else if (CtrlType == CTRL_TYPE.TELNET)
            {
                switch (cmd)
                {
                    case UI_CMD.UPDATE_FIRMWARE:
                    case UI_CMD.UPLOAD_EDID_FILE:
                        msg += Message.INSERT_USB + Environment.NewLine;
                        break;
                    case UI_CMD.RESET_DEFAULT:
                        break;
                    default:
                        return;
                }

                switch (cmd)
                {
                    case UI_CMD.UPDATE_FIRMWARE:
                        msg += Message.SEARCH_CONNECT + "after updating finished.";
                        break;
                    case UI_CMD.RESET_DEFAULT:
                        msg += Message.SEARCH_CONNECT + "after setting factory default.";
                        break;
                    case UI_CMD.UPLOAD_EDID_FILE:
                        msg += Message.SEARCH_CONNECT + "after uploading EDID file.";
                        break;
                }

                ConnectUnit(false);
                System.Threading.Thread.Sleep(500);
            }
            else
            {
                if (cmd == UI_CMD.UPDATE_FIRMWARE || cmd == UI_CMD.UPLOAD_EDID_FILE)
                    msg += Message.INSERT_USB;
                else
                    return;
            }

            if (!string.IsNullOrEmpty(msg))
                EventManager.Singleton.PostEvent(EventManager.EVENT_ID.SHOW_MESSAGE, new object[] { msg });
        }

        protected override void OnCommandReceived(object sender, UI_CMD cmd)
        {
            // Entry point for UI commands from this model and its children. Several branches cast
            // sender to the model that raises that command, so a command from any other type
            // throws InvalidCastException. After the switch the base handler runs, then
            // ShowMessage, which may disconnect.
            PrintLog.Log("+, sender={0}, cmd={1}", sender, cmd);
            switch (cmd)
            {
                case UI_CMD.CONNECT:
                    ConnectUnit(true);
                    break;
                case UI_CMD.DISCONNECT:
                    ConnectUnit(false);
                    break;
                case UI_CMD.RELINK_NETWORK:
                    // Reconnect: both calls reset the init bits and each blocks for 500 ms, so the
                    // calling thread waits about a second.
                    ConnectUnit(false);
                    ConnectUnit(true);
                    break;
                case UI_CMD.SET_LAYOUT:
                    SetLayoutSettings((LayoutModel)sender);
                    break;
                case UI_CMD.UPDATE_FIRMWARE:                    
                    SendCommand(SYSTEM_CMD.UPDATE_FW);
                    break;
                case UI_CMD.RESET_DEFAULT:
                    SendCommand(SYSTEM_CMD.SET_FACTORY_DEF);
                    break;
                case UI_CMD.SAVE_NETWORK:
                    SetNetworkSettings((NetworkModel)sender);
                    break;
                case UI_CMD.SAVE_EDID_NAME:
                    {
                        CustomEDIDItemViewModel item = (CustomEDIDItemViewModel)sender;
                        // Custom EDID items count from 1 while the device counts them from 7, so
                        // item 1 is sent as 7 and item 2 as 8. This matches the id - 7 lookup in
                        // AnalyzeInputData.
                        SendCommand(INPUT_CMD.SET_EDID_NAME, item.Index - 1 + 7, item.CustomName);
                    }
                    break;
                case UI_CMD.UPLOAD_EDID_FILE:
                    {
                        CustomEDIDItemViewModel item = (CustomEDIDItemViewModel)sender;
                        SendCommand(INPUT_CMD.SET_EDID_FILE, item.Index);
                    }
                    break;
                case UI_CMD.SAVE_INPUTS:
                    {
                        InputItemModel item = (InputItemModel)sender;
                        // The EDID selection goes out 1-based (SelEDIDIndex 2 sends 3), the
                        // inverse of the - 1 applied when the reply is parsed.
                        int edidIndex = item.SelEDIDIndex + 1;
                        int hdcpMode = Convert.ToInt32(item.HDCPMode);
                        SendCommand(INPUT_CMD.SET_EDID_HDCP, item.Index, edidIndex, hdcpMode);
                    }
                    break;
                case UI_CMD.TEST_POWER_OFF:
                    {
                        AutoPowerCmdViewModel powerCmd = ((AutoPowerViewModel)sender).PowerOffCmd;                        
                        // RS232 power commands carry the format as well as the text; any other
                        // control type is sent as a CEC command.
                        if (POWER_CTRL_TYPE.RS232 == powerCmd.SelCtrlType)
                            SendCommand(POWER_CONFIG.TEST_POWER_OFF_232, powerCmd.Format, powerCmd.Command);
                        else
                            SendCommand(POWER_CONFIG.TEST_POWER_OFF_CEC, powerCmd.Command);
                    }
                    break;
                case UI_CMD.SAVE_POWER_OFF:
                    {
                        AutoPowerCmdViewModel powerCmd = ((AutoPowerViewModel)sender).PowerOffCmd;
                        if (POWER_CTRL_TYPE.RS232 == powerCmd.SelCtrlType)
                            SendCommand(POWER_CONFIG.SET_POWER_OFF_232, powerCmd.Format, powerCmd.Command);
                        else
                            SendCommand(POWER_CONFIG.SET_POWER_OFF_CEC, powerCmd.Command);
                    }
                    break;
                case UI_CMD.TEST_POWER_ON:
                    {
                        AutoPowerCmdViewModel powerCmd = ((AutoPowerViewModel)sender).PowerOnCmd;
                        if (POWER_CTRL_TYPE.RS232 == powerCmd.SelCtrlType)
                            SendCommand(POWER_CONFIG.TEST_POWER_ON_232, powerCmd.Format, powerCmd.Command);
                        else
                            SendCommand(POWER_CONFIG.TEST_POWER_ON_CEC, powerCmd.Command);
                    }
                    break;
                case UI_CMD.SAVE_POWER_ON:
                    {
                        AutoPowerCmdViewModel powerCmd = ((AutoPowerViewModel)sender).PowerOnCmd;
                        if (POWER_CTRL_TYPE.RS232 == powerCmd.SelCtrlType)
                            SendCommand(POWER_CONFIG.SET_POWER_ON_232, powerCmd.Format, powerCmd.Command);
                        else
                            SendCommand(POWER_CONFIG.SET_POWER_ON_CEC, powerCmd.Command);
                    }
                    break;
                case UI_CMD.LOAD_RS232_CONFIG:
                    // Sends every RS232_CONFIG value from GET_BAUD_RATE up to MAX_NUM, in enum
                    // order.
                    for (RS232_CONFIG c = RS232_CONFIG.GET_BAUD_RATE; c < RS232_CONFIG.MAX_NUM; c++)
                        SendCommand(c);
                    break;
                case UI_CMD.SAVE_RS232_CONFIG:
                    {
                        RS232ViewModel itemViewModel = (RS232ViewModel)sender;
                        // Selections are zero-based in the view model and 1-based on the device,
                        // so each one is sent plus one.
                        SendCommand(RS232_CONFIG.SET_BAUD_RATE, itemViewModel.SelBaudRate + 1);
                        SendCommand(RS232_CONFIG.SET_DATA_BITS, itemViewModel.SelDataBits + 1);
                        SendCommand(RS232_CONFIG.SET_PARITY, itemViewModel.SelParity + 1);
                        SendCommand(RS232_CONFIG.SET_STOP_BITS, itemViewModel.SelStopBits + 1);
                        SendCommand(RS232_CONFIG.SET_TERMINATOR, itemViewModel.SelTerminator + 1);
                    }
                    break;
                case UI_CMD.SAVE_OUTPUTS:
                    break;
            }
            base.OnCommandReceived(sender, cmd);
            ShowMessage(cmd);
            PrintLog.Log("-");
        }

        protected override void OnValueChanged(object sender, KeyValuePair<Enum, object> arg)
        {
            // Routes a child's value change to the overload for its enum type. An enum type
            // without an overload only reaches the base handler.
            PrintLog.Log("+, sender={0}, arg={1}", sender, arg);
            Enum cmd = arg.Key;
            object value = arg.Value;
            if (typeof(NETWORK_CMD) == cmd.GetType())
                OnValueChanged((NETWORK_CMD)cmd, value);
            else if (typeof(WALL_CMD) == cmd.GetType())
                OnValueChanged((WALL_CMD)cmd, value);
            else if (typeof(INPUT_CMD) == cmd.GetType())
                OnValueChanged((INPUT_CMD)cmd, value);
            else if (typeof(OUTPUT_CMD) == cmd.GetType())
                OnValueChanged((OUTPUT_CMD)cmd, value);
            else if (typeof(POWER_CONFIG) == cmd.GetType())
                OnValueChanged((POWER_CONFIG)cmd, value);
            base.OnValueChanged(sender, arg);
            PrintLog.Log("-");
        }

        private void OnValueChanged(NETWORK_CMD cmd, object value)
        {
            // Null values are dropped, the listed settings are forwarded unchanged, and other
            // network commands are ignored.
            if (value == null) return;
            switch (cmd)
            {
                case NETWORK_CMD.SET_IP_MODE:
                    SendCommand(NETWORK_CMD.SET_IP_MODE, value);
                    break;
                case NETWORK_CMD.SET_IP_ADDR:
                    SendCommand(NETWORK_CMD.SET_IP_ADDR, value);
                    break;
                case NETWORK_CMD.SET_SUBNET:
                    SendCommand(NETWORK_CMD.SET_SUBNET, value);
                    break;
                case NETWORK_CMD.SET_GATEWAY:
                    SendCommand(NETWORK_CMD.SET_GATEWAY, value);
                    break;
                case NETWORK_CMD.SET_DNS:
                    SendCommand(NETWORK_CMD.SET_DNS, value);
                    break;
            }
        }

        private void OnValueChanged(WALL_CMD cmd, object value)
        {
            if (value == null) return;
            switch (cmd)
            {
                case WALL_CMD.SET_LAYOUT:
                    {
                        // The value text is split on spaces and its first and last tokens are
                        // sent: "4 3" sends 4 and 3, and a value without a space sends the same
                        // token twice.
                        string[] values = value.ToString().Split(' ');
                        SendCommand(WALL_CMD.SET_LAYOUT, values.FirstOrDefault(), values.LastOrDefault());
                    }
                    break;
                case WALL_CMD.SET_ROTATE:
                    SendCommand(WALL_CMD.SET_ROTATE, Convert.ToInt32(value));
                    break;
                case WALL_CMD.SET_BEZEL_STATE:
                    // The boolean is turned into the switch word that ConvertEx.BoolToSwitch
                    // gives, the form SwitchToBool reads back from replies.
                    SendCommand(WALL_CMD.SET_BEZEL_STATE, ConvertEx.BoolToSwitch(Convert.ToBoolean(value)));
                    break;
                case WALL_CMD.SET_BEZEL_HORIZ:
                    SendCommand(WALL_CMD.SET_BEZEL_HORIZ, value);
                    break;
                case WALL_CMD.SET_BEZEL_VERT:
                    SendCommand(WALL_CMD.SET_BEZEL_VERT, value);
                    break;
            }
        }

        private void OnValueChanged(INPUT_CMD cmd, object value)
        {
            if (value == null) return;
            switch (cmd)
            {
                case INPUT_CMD.SET_INPUT_TYPE:
                    SendCommand(INPUT_CMD.SET_INPUT_TYPE, Convert.ToInt32(value));
                    break;
                case INPUT_CMD.SET_EDID_MODE:
                    SendCommand(INPUT_CMD.SET_EDID_MODE, Convert.ToInt32(value));
                    break;
                case INPUT_CMD.SET_EDID_NAME:
                    SendCommand(INPUT_CMD.SET_EDID_NAME, value.ToString());
                    break;
                case INPUT_CMD.SET_EDID_FILE:
                    SendCommand(INPUT_CMD.SET_EDID_FILE, Convert.ToInt32(value));
                    break;
                case INPUT_CMD.SET_HDCP_MODE:
                    SendCommand(INPUT_CMD.SET_HDCP_MODE, Convert.ToInt32(value));
                    break;
            }
        }

        private void OnValueChanged(OUTPUT_CMD cmd, object value)
        {
            if (value == null) return;
            switch (cmd)
            {
                case OUTPUT_CMD.SET_OSD_STATE:
                    // The OSD mode number is turned back into the OSD_MODE's description text
                    // before sending.
                    SendCommand(cmd, ((OSD_MODE)Convert.ToInt32(value)).GetEnumDescription());
                    break;
                case OUTPUT_CMD.SET_AUDIO_MUTE:
                    SendCommand(cmd, ConvertEx.BoolToSwitch(Convert.ToBoolean(value)));
                    break;
                case OUTPUT_CMD.SET_AUDIO_VOLUME:
                    SendCommand(cmd, Convert.ToInt32(value));
                    break;
                case OUTPUT_CMD.SET_AUDIO_DELAY:
                    SendCommand(cmd, Convert.ToInt32(value));
                    break;
                case OUTPUT_CMD.SET_AUTO_POWER_STATE:
                    SendCommand(cmd, ConvertEx.BoolToSwitch(Convert.ToBoolean(value)));
                    break;
            }
        }

        private void OnValueChanged(POWER_CONFIG cmd, object value)
        {
            // Null values are dropped. The power state goes out as a switch word, and the timeout
            // is sent unchanged.
            if (value == null) return;
            switch (cmd)
            {
                case POWER_CONFIG.SET_POWER_TIMEOUT:
                    SendCommand(POWER_CONFIG.SET_POWER_TIMEOUT, value);
                    break;
                case POWER_CONFIG.SET_POWER_STATE:
                    bool isON = Convert.ToBoolean(value);
                    SendCommand(POWER_CONFIG.SET_POWER_STATE, ConvertEx.BoolToSwitch(isON));                    
                    break;
            }
        }

        private void GetSystemSettings()
        {
            // Marks the system commands from GET_MODEL_NAME up to UPDATE_FW, which no reply
            // records, as expected.
            for (SYSTEM_CMD cmd = SYSTEM_CMD.GET_MODEL_NAME; cmd < SYSTEM_CMD.UPDATE_FW; cmd++)
                SetStatus(INIT_STATUS.SYSTEM_CHECKSUM, cmd);
        }

        /// <summary>
        /// 取得畫面設定
        /// </summary>
        private void GetLayoutSettings()
        {
            // Expects every wall command from GET_UNIT_INDEX below MAX_NUM except GET_ROTATE. Only
            // master units call this.
            for (WALL_CMD cmd = WALL_CMD.GET_UNIT_INDEX; cmd < WALL_CMD.MAX_NUM; cmd++)
                if (WALL_CMD.GET_ROTATE != cmd)
                    SetStatus(INIT_STATUS.WALL_CHECKSUM, cmd);
        }

        private void SetLayoutSettings(LayoutModel item)
        {
            // Sends layout, bezel state and both bezel sizes, in that order. The column count
            // comes from the item passed in and the row count from the shared LayoutItem.
            SendCommand(WALL_CMD.SET_LAYOUT, item.SelColumnNum, LayoutItem.SelRowNum);
            SendCommand(WALL_CMD.SET_BEZEL_STATE, ConvertEx.BoolToSwitch(item.BezelEnabled));
            SendCommand(WALL_CMD.SET_BEZEL_HORIZ, item.BezelH);
            SendCommand(WALL_CMD.SET_BEZEL_VERT, item.BezelV);
        }

        /// <summary>
        /// 取得網路設定
        /// </summary>
        private void GetNetworkSettings()
        {
            // Expects every network command from GET_MAC_ADDR below MAX_NUM except GET_IP_CONFIG.
            for (NETWORK_CMD cmd = NETWORK_CMD.GET_MAC_ADDR; cmd < NETWORK_CMD.MAX_NUM; cmd++)
                if (NETWORK_CMD.GET_IP_CONFIG != cmd)
                    SetStatus(INIT_STATUS.NETWORK_CHECKSUM, cmd);
        }

        private void SetNetworkSettings(DiscoveryInfo info)
        {
            // Mode 0 is static addressing. Only then are the address fields sent, each skipped
            // when empty, and the mode goes last and only when it is 0 or 1.
            if (info.iIpMode == 0)
            {
                if (!string.IsNullOrEmpty(info.sIpAddr))
                    SendCommand(NETWORK_CMD.SET_IP_ADDR, info.sIpAddr);
                if (!string.IsNullOrEmpty(info.sSubnet))
                    SendCommand(NETWORK_CMD.SET_SUBNET, info.sSubnet);
                if (!string.IsNullOrEmpty(info.sGateway))
                    SendCommand(NETWORK_CMD.SET_GATEWAY, info.sGateway);
                if (!string.IsNullOrEmpty(info.sDNS))
                    SendCommand(NETWORK_CMD.SET_DNS, info.sDNS);
            }

            if (0 <= info.iIpMode && info.iIpMode < 2)
                SendCommand(NETWORK_CMD.SET_IP_MODE, info.iIpMode);
        }

        private void SetNetworkSettings(NetworkModel item)
        {
            // Same order as the DiscoveryInfo overload, static address fields first and the mode
            // last, but without the emptiness and range checks.
            if (item.IPMode == 0)
            {
                SendCommand(NETWORK_CMD.SET_IP_ADDR, item.IPAddress);
                SendCommand(NETWORK_CMD.SET_SUBNET, item.Subnet);
                SendCommand(NETWORK_CMD.SET_GATEWAY, item.Gateway);
                SendCommand(NETWORK_CMD.SET_DNS, item.DNS);
            }
            SendCommand(NETWORK_CMD.SET_IP_MODE, item.IPMode);
        }

        /// <summary>
        /// 取得輸入端設定
        /// </summary>
        private void GetInputSettings()
        {
            // Expects every input command from GET_INPUT_STATE below MAX_NUM.
            for (INPUT_CMD cmd = INPUT_CMD.GET_INPUT_STATE; cmd < INPUT_CMD.MAX_NUM; cmd++)
                SetStatus(INIT_STATUS.INPUT_CHECKSUM, cmd);
        }

        /// <summary>
        /// 取得輸出端設定
        /// </summary>
        private void GetOutputSettings()
        {
            for (OUTPUT_CMD cmd = OUTPUT_CMD.GET_OUTPUT_STATE; cmd < OUTPUT_CMD.MAX_NUM; cmd++)
            {
                // Stops at GET_AUDIO_VOLUME, so only the output commands ranked before it are
                // expected.
                if (OUTPUT_CMD.GET_AUDIO_VOLUME == cmd) break;
                SetStatus(INIT_STATUS.OUTPUT_CHECKSUM, cmd);
            }
        }

        /// <summary>
        /// 取得AutoPower設定
        /// </summary>
        private void GetAutoPowerSettings()
        {
            // Unlike the other Get helpers, this one sends its queries. Their replies fill
            // AutoPowerSetup and never set init bits.
            for (POWER_CONFIG cmd = POWER_CONFIG.GET_POWER_TIMEOUT; cmd < POWER_CONFIG.MAX_NUM; cmd++)
                SendCommand(cmd);

            for (RS232_CONFIG c = RS232_CONFIG.GET_BAUD_RATE; c < RS232_CONFIG.MAX_NUM; c++)
                SendCommand(c);
        }

        private int EnumToBit(Enum param)
        {
            // Maps an enum's numeric value n to 2^n; for example, 3 gives 8. Values must stay
            // below 31 for the bit to fit in an int.
            return (int)Math.Pow(2, Convert.ToInt32(param));
        }

        #endregion

        #region Dispose

        public override void Dispose()
        {
            // Detaches from the control and disposes it, so later connect, receive or error events
            // no longer reach this model.
            if (Ctrl != null)
            {
                Ctrl.ConnectState -= OnConnectState;
                Ctrl.ReceiveMessage -= OnReceiveMessage;
                Ctrl.OccurError -= OnOccurError;
                Ctrl.Dispose();
                Ctrl = null;
            }

            // No connect event reaches this model any more, so the keep-alive loop is stopped
            // here; the event wakes it from its wait.
            if (m_ctsDetecting != null) m_ctsDetecting.Cancel();
            m_evSignal.Set();

            // LayoutItem is static and its handler list refers to this instance. Without this step
            // the instance would stay reachable and keep receiving layout events.
            LayoutItem.CommandReceived -= OnCommandReceived;
            LayoutItem.ValueChanged -= OnValueChanged;

            NetworkItem.CommandReceived -= OnCommandReceived;
            NetworkItem.ValueChanged -= OnValueChanged;

            // Removing items one by one raises a Remove notification for each, so
            // Items_CollectionChanged unhooks and disposes them. The collection handlers are
            // detached only afterwards.
            for (int n = InputItems.Count - 1; 0 <= n; n--)
                InputItems.RemoveAt(n);

            for (int n = OutputItems.Count - 1; 0 <= n; n--)
                OutputItems.RemoveAt(n);

            InputItems.CollectionChanged -= Items_CollectionChanged;
            OutputItems.CollectionChanged -= Items_CollectionChanged;
        }

        ~UnitModel()
        {
            // The finalizer runs Dispose too. It can only run once nothing, including the static
            // LayoutItem's handler list, still refers to this instance.
            Dispose();
        }

        #endregion
    }
}
