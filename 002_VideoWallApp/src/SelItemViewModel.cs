/*
 * Wraps a DetailModel for one unit shown in a list, exposing its Id, control type, content,
 * discovery details and connection state. It adds a selection flag that lives only in the view
 * model. Row commands are raised through HandleMe, and model changes are re-raised as property
 * changes through the inherited handler.
 */
using System;
using Utility;
using DiscoveryLib;
using ConnLib;

namespace VideoWallApp
{
    #region [Adapter Model]
    public class SelItemViewModel : BaseViewModel
    {
        private DetailModel m_oModel;
        public DetailModel Model { get { if (m_oModel == null) m_oModel = new DetailModel(); return m_oModel; } }
        public int Id { get { return Model.Id; } set { Model.Id = value; } }
        public ConnLib.Param.CTRL_TYPE Type { get { return Model.Type; } }
        public String Content { get { return Model.Content; } }
        public DiscoveryInfo DetailInfo { get { return Model.DetailInfo; } }
        /// <summary>
        /// Key used to recognise a unit: the discovery MAC address for TELNET units, the content
        /// for RS232 units, and an empty string otherwise; SelectionViewModel compares discovery
        /// MACs against it to avoid duplicates.
        /// </summary>
        public String Tag {
            get
            {
                switch (Type)
                {
                    case ConnLib.Param.CTRL_TYPE.TELNET:
                        return Model.DetailInfo.sMacAddr;
                    case ConnLib.Param.CTRL_TYPE.RS232:
                        return Model.Content;
                    default:
                        return String.Empty;
                }
            }
        }
        public bool IsConnected { get { return Model.IsConnected; } set { Model.IsConnected = value; } }
        /// <summary>
        /// ARGB hex strings: opaque green when connected, light grey otherwise.
        /// </summary>
        public String HexColor { get { return IsConnected ? "#FF00FF00" : "#FFC8C8C8"; } }

        #region External Request
        private bool m_bIsSelected;
        public bool IsSelected { get { return m_bIsSelected; } set { if (m_bIsSelected == value) return; m_bIsSelected = value; OnPropertyChanged("IsSelected"); } }
        #endregion

        #region Command Section
        public EventHandler<ValueArgs<SEL_ITEM_CMD>> HandleMe;
        /// <summary>
        /// Raises HandleMe with this item as sender; nothing happens unless a listener is attached.
        /// </summary>
        public void Handle(SEL_ITEM_CMD cmd)
        {
            if (this.HandleMe != null) this.HandleMe(this, new ValueArgs<SEL_ITEM_CMD>(cmd));
        }
        #endregion

        #region [Constructor]
        public SelItemViewModel(String name) { Initialize(new DetailModel(name)); }
        public SelItemViewModel(DiscoveryInfo info) { Initialize(new DetailModel(info)); }
        public SelItemViewModel(DetailModel model) { Initialize(model); }
        /// <summary>
        /// All three constructors pass through here, so each instance subscribes to its model once.
        /// </summary>
        private void Initialize(DetailModel model)
        {
            m_oModel = model;
            m_oModel.PropertyChanged += this.OnPropertyChanged;
        }
        ~SelItemViewModel()
        {
            m_oModel.PropertyChanged -= this.OnPropertyChanged;
        }
        #endregion
    }
    #endregion
}
