/*
 * Holds observable state for one output: fixed index, name, detection flag and HDCP status,
 * raising change notifications only when a value actually changes.
 */
namespace VideoWallApp
{
	public class OutputItemModel : BaseModel
	{
		private bool m_bIsDetected = false;
		private HDCP_STATUS m_eHDCPStatus;

		public int Index { get; private set; }
		public string ItemName { get; set; }

		/// <summary>
		/// A detection change also notifies HexColor so its bindings refresh.
		/// </summary>
		public bool IsDetected { get { return m_bIsDetected; } set { if (m_bIsDetected == value) { return; } m_bIsDetected = value; OnPropertyChanged("IsDetected"); OnPropertyChanged("HexColor"); } }
		public HDCP_STATUS HDCPStatus { get { return m_eHDCPStatus; } set { if (m_eHDCPStatus == value) { return; } m_eHDCPStatus = value; OnPropertyChanged("HDCPStatus"); } }

		public OutputItemModel(int index = 0, string name = null)
		{
			Index = index;
			ItemName = name;
		}

		~OutputItemModel()
		{
			Dispose();
		}
	}
}
