/*
 * Exposes one device's network settings for binding. NetworkModel keeps them in a DiscoveryInfo
 * and raises PropertyChanged only when a value really changes. NetworkViewModel wraps the model
 * and re-raises its notifications under the same names, so bindings on the view model refresh when
 * the model changes. Its Save and Relink commands post an event carrying the model, and whoever
 * handles EXECUTE_COMMAND does the actual work. MACAddress is read-only on the view model.
 */
using System;
using DiscoveryLib;
using Utility;

namespace VideoWallApp
{
    public class NetworkViewModel : BaseViewModel
    {
        #region [Public Fields]
        private NetworkModel m_oModel;
        /// <summary>
        /// Creates an empty model on first access if none was supplied, so Model never returns
        /// null.
        /// </summary>
        public NetworkModel Model { get {if (m_oModel == null) m_oModel = new NetworkModel(); return m_oModel; } }
        public String MACAddress { get { return Model.MACAddress; } }
        public String IPAddress { get { return Model.IPAddress; } set { Model.IPAddress = value; } }
        public String Subnet { get { return Model.Subnet; } set { Model.Subnet = value; } }
        public String Gateway { get { return Model.Gateway; } set { Model.Gateway = value; } }
        public String DNS { get { return Model.DNS; } set { Model.DNS = value; } }
        public int IPMode { get { return Model.IPMode; } set { Model.IPMode = value; } }

        private RelayCommand m_oSaveCommand;
        public RelayCommand SaveCommand
        {
            get
            {
                if (m_oSaveCommand == null)
                {
                    m_oSaveCommand = new RelayCommand();
                    // Both commands can always run; executing one only posts the command id with
                    // the model, so the receiver reads the current field values from it.
                    m_oSaveCommand.CanExecuteAction = obj => { return true; };
                    m_oSaveCommand.ExecuteAction = obj =>
                    {
                        PostEvent(UI_CMD.SAVE_NETWORK, Model);
                    };
                }
                return m_oSaveCommand;
            }
        }
        private RelayCommand m_oRelinkCommand;
        public RelayCommand RelinkCommand
        {
            get
            {
                if (m_oRelinkCommand == null)
                {
                    m_oRelinkCommand = new RelayCommand();
                    m_oRelinkCommand.CanExecuteAction = obj => { return true; };
                    m_oRelinkCommand.ExecuteAction = obj =>
                    {
                        PostEvent(UI_CMD.RELINK_NETWORK, Model);
                    };
                }
                return m_oRelinkCommand;
            }
        }
        #endregion

        #region [Constructor]
        public NetworkViewModel(NetworkModel model = null)
        {
            // A null argument leaves the field null, and the Model getter on the next line then
            // creates a blank model before subscribing, so the subscription always has a target.
            m_oModel = model;
            Model.PropertyChanged += this.OnPropertyChanged;
        }
        /// <summary>
        /// Unsubscribes from the model only when this view model is finalized.
        /// </summary>
        ~NetworkViewModel()
        {
            m_oModel.PropertyChanged -= this.OnPropertyChanged;
        }
        #endregion
    }

    public class NetworkModel :  BaseModel
    {
        private DiscoveryInfo m_oInfo;
        /// <summary>
        /// Every setter returns early on an equal value, so reassigning the same value raises no
        /// PropertyChanged; writes go straight into the DiscoveryInfo.
        /// </summary>
        public String MACAddress { get { return m_oInfo.sMacAddr; } set { if (m_oInfo.sMacAddr == value) return; m_oInfo.sMacAddr = value; OnPropertyChanged("MACAddress"); } }
        public String IPAddress { get { return m_oInfo.sIpAddr; } set { if (m_oInfo.sIpAddr == value) return; m_oInfo.sIpAddr = value; OnPropertyChanged("IPAddress"); } }
        public String Subnet { get { return m_oInfo.sSubnet; } set { if (m_oInfo.sSubnet == value) return; m_oInfo.sSubnet = value; OnPropertyChanged("Subnet"); } }
        public String Gateway { get { return m_oInfo.sGateway; } set { if (m_oInfo.sGateway == value) return; m_oInfo.sGateway = value; OnPropertyChanged("Gateway"); } }
        public String DNS { get { return m_oInfo.sDNS; } set { if (m_oInfo.sDNS == value) return; m_oInfo.sDNS = value; OnPropertyChanged("DNS"); } }
        public int IPMode { get { return m_oInfo.iIpMode; } set { if (m_oInfo.iIpMode == value) return; m_oInfo.iIpMode = value; OnPropertyChanged("IPMode"); } }

        /// <summary>
        /// A passed DiscoveryInfo is kept by reference, so the setters change the caller's object;
        /// without one, a blank DiscoveryInfo is used.
        /// </summary>
        public NetworkModel(DiscoveryInfo info = null)
        {
            if (info == null) m_oInfo = new DiscoveryInfo();
            else m_oInfo = info;
        }
    }
}
