namespace ConnLib.Param
{
	/// <summary>
	/// Connection type
	/// </summary>
	public enum CTRL_TYPE
	{
		/// <summary>
		/// Values start at zero in declaration order, so reordering changes stored or compared
		/// numbers.
		/// </summary>
		TELNET,
		RS232,
	}

	/// <summary>
	/// Command requst
	/// </summary>
	public enum REQUEST_TYPE
	{
		DISCOVERY,
		SAVE,
		REBOOT,
	}

	/// <summary>
	/// UDP mode
	/// </summary>
	public enum UDP_MODE
	{
		/// <summary>
		/// Explicit bit values, so the two modes can be tested as flags.
		/// </summary>
		BROADCAST = 0x02,
		MULTICAST = 0x04,
		DEFAULT = BROADCAST | MULTICAST,
	}

	/// <summary>
	/// Baud rate for RS232
	/// </summary>
	public enum BAUD_RATE
	{
		/// <summary>
		/// Each member's value is the rate itself, so a cast to int gives the number SerialPort
		/// expects.
		/// </summary>
		RATE_110 = 110,
		RATE_300 = 300,
		RATE_1200 = 1200,
		RATE_2400 = 2400,
		RATE_4800 = 4800,
		RATE_9600 = 9600,
		RATE_19200 = 19200,
		RATE_38400 = 38400,
		RATE_57600 = 57600,
		RATE_115200 = 115200,
		RATE_230400 = 230400,
		RATE_460800 = 460800,
		RATE_921600 = 921600,
	}
}
