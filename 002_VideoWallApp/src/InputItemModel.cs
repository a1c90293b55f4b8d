/*
 * Holds observable state for one input: fixed index, name, detection flag, selected EDID index and
 * HDCP mode. Each setter returns early on an unchanged value, so notifications fire only on real
 * changes.
 */
namespace VideoWallApp
{
	public class InputItemModel : BaseModel
	{
		private bool m_bIsDetected = false;
		private int m_nSelEDIDIndex = 0;
		private HDCP_MODE m_eHDCPMode;

		public int Index { get; private set; }
		public string ItemName { get; set; }
		/// <summary>
		/// A detection change also notifies HexColor, so bindings to that value refresh too.
		/// </summary>
		public bool IsDetected { get { return m_bIsDetected; } set { if (m_bIsDetected == value) { return; } m_bIsDetected = value; OnPropertyChanged("IsDetected"); OnPropertyChanged("HexColor"); } }
		public int SelEDIDIndex { get { return m_nSelEDIDIndex; } set { if (m_nSelEDIDIndex == value) { return; } m_nSelEDIDIndex = value; OnPropertyChanged("SelEDIDIndex"); } }
		public HDCP_MODE HDCPMode { get { return m_eHDCPMode; } set { if (m_eHDCPMode == value) { return; } m_eHDCPMode = value; OnPropertyChanged("HDCPMode"); } }

		public InputItemModel(int index = 0, string name = null)
		{
			Index = index;
			ItemName = name;
		}

		~InputItemModel()
		{
			Dispose();
		}
	}
}
