/*
 * Holds the app's enums: commands the view raises, init steps, and per-area unit command sets
 * (system, network, input, output, wall, power, RS232), plus display values.
 * EnumHelper.GetEnumDescription returns a member's Description, or its name when it has none.
 * EnumTryParse maps text back to a member by either form. So a Description is both the text sent
 * to the unit and the text shown and parsed back.
 */
using System.ComponentModel;

namespace VideoWallApp
{
    // Members that UnitModel sends carry the unit's command text as their [Description], with
    // {0}, {1}... for the arguments in the order UnitModel passes them. In the *_CMD enums NONE
    // comes first, then the SET members, then the GET members, then MAX_NUM: UnitModel marks
    // ranges of GETs as expected replies, one bit per value (EnumToBit), so values stay below 31.

    public enum UI_CMD
    {
        /// <summary>
        /// These members have no Description, so their text is their name. Values run from 0 to 18.
        /// </summary>
        CONNECT,
        DISCONNECT,
        DEBUG_ON,
        UNIT_DISCONNECT,
        RELINK_NETWORK,
        SAVE_NETWORK,
        SET_LAYOUT,
        UPDATE_FIRMWARE,
        RESET_DEFAULT,
        SAVE_INPUTS,
        SAVE_OUTPUTS,
        SAVE_EDID_NAME,
        UPLOAD_EDID_FILE,
        TEST_POWER_OFF,
        SAVE_POWER_OFF,
        TEST_POWER_ON,
        SAVE_POWER_ON,
        LOAD_RS232_CONFIG,
        SAVE_RS232_CONFIG,
    }

    public enum SEL_WIN_CMD
    {
        REFRESH,
        SELECT,
        DELETE,
        ORDER_UP,
        ORDER_DOWN,
        ARRANGE,
        CLEAR,
        CONNECT,
        DISCONNECT,
        CLOSE,
    }

    public enum SEL_ITEM_CMD
    {
        SAVE,
        REBOOT,
        DELETE,
    }

    /// <summary>
    /// INIT_STARTED is 0, so it is marked as bit 0.
    /// </summary>
    public enum INIT_STATUS
    {
        INIT_STARTED,
        INIT_FINISHED,
        SYSTEM_STATUS,
        SYSTEM_CHECKSUM,
        NETWORK_STATUS,
        NETWORK_CHECKSUM,
        INPUT_STATUS,
        INPUT_CHECKSUM,
        OUTPUT_STATUS,
        OUTPUT_CHECKSUM,
        WALL_STATUS,
        WALL_CHECKSUM,
    }

    public enum SYSTEM_CMD
    {
        /// <summary>
        /// Values run from 1 to 7. The three GETs without text fall back to their names, such as
        /// "GET_MODEL_NAME".
        /// </summary>
        NONE,
        GET_MODEL_NAME,
        GET_SERIAL_NUM,
        GET_FW_VER,
        [Description("update mcu")] UPDATE_FW,
        [Description("factory default")] SET_FACTORY_DEF,
        [Description("get machine status")] GET_MACHINE_STATUS,
        [Description("get device active")] GET_DEVICE_ACTIVE,
    }

    public enum NETWORK_CMD
    {
        NONE,
        /// <summary>
        /// With argument 1, this becomes "set ip mode 1". The SETs are 1 to 5, the GETs 6 to 11,
        /// and MAX_NUM is 12.
        /// </summary>
        [Description("set ip mode {0}")] SET_IP_MODE,
        [Description("set ipaddr {0}")] SET_IP_ADDR,
        [Description("set netmask {0}")] SET_SUBNET,
        [Description("set gateway {0}")] SET_GATEWAY,
        [Description("set dns {0}")] SET_DNS,
        GET_MAC_ADDR,
        GET_IP_MODE,
        GET_IP_ADDR,
        GET_SUBNET,
        GET_GATEWAY,
        GET_IP_CONFIG,
        MAX_NUM,
    }

    public enum INPUT_CMD
    {
        NONE,
        [Description("set route {0}")] SET_INPUT_TYPE,
        [Description("set edid mode {0}")] SET_EDID_MODE,
        /// <summary>
        /// This takes two arguments in order, the EDID and then its name; SET_EDID_HDCP below takes
        /// three.
        /// </summary>
        [Description("set edid {0} name {1}")] SET_EDID_NAME,
        [Description("upload edid {0}")] SET_EDID_FILE,
        [Description("set hdcp mode {0}")] SET_HDCP_MODE,
        [Description("set in {0} edid {1} hdcp mode {2}")] SET_EDID_HDCP,
        GET_INPUT_STATE,
        GET_INPUT_TYPE,
        /// <summary>
        /// This is the only GET here with command text; the other GETs fall back to their names.
        /// The GETs span 7 to 12, and MAX_NUM is 13.
        /// </summary>
        [Description("get hdcp status")] GET_HDCP_STATUS,
        GET_EDID_MODE,
        GET_HDCP_MODE,
        GET_EDID_NAME,
        MAX_NUM,
    }

    public enum OUTPUT_CMD
    {
        NONE,
        [Description("set audio delay {0}")] SET_AUDIO_DELAY,
        [Description("set audio volume {0}")] SET_AUDIO_VOLUME,
        [Description("set osd info display {0}")] SET_OSD_STATE,
        [Description("set audio mute {0}")] SET_AUDIO_MUTE,
        [Description("set power supply {0}")] SET_AUTO_POWER_STATE,
        /// <summary>
        /// The GETs span 6 to 11, and MAX_NUM is 12.
        /// </summary>
        GET_OUTPUT_STATE,
        GET_HDCP_STATUS,
        GET_OSD_STATE,
        GET_AUDIO_MUTE,
        GET_AUTO_POWER_STATE,
        GET_AUDIO_VOLUME,
        MAX_NUM,
    }

    public enum WALL_CMD
    {
        NONE,
        [Description("set video wall unit index {0}")] SET_UNIT_INDEX,
        /// <summary>
        /// This takes two arguments in the order shown. The wall GETs span 7 to 12, and MAX_NUM is
        /// 13.
        /// </summary>
        [Description("set video wall layout {0} {1}")] SET_LAYOUT,
        [Description("set video wall rotate {0}")] SET_ROTATE,
        [Description("set video wall bezel mode {0}")] SET_BEZEL_STATE,
        [Description("set video wall h bezel {0}")] SET_BEZEL_HORIZ,
        [Description("set video wall v bezel {0}")] SET_BEZEL_VERT,
        GET_UNIT_INDEX,
        GET_LAYOUT,
        GET_ROTATE,
        GET_BEZEL_STATE,
        GET_BEZEL_HORIZ,
        GET_BEZEL_VERT,
        MAX_NUM,
    }

    public enum POWER_CONFIG
    {
        /// <summary>
        /// There is no NONE member, so this set starts at 0, and every member, the GETs included,
        /// carries text. The RS232 forms take two arguments and the CEC forms one. The GETs are 10
        /// to 13.
        /// </summary>
        [Description("set auto power timeout {0}")] SET_POWER_TIMEOUT,
        [Description("set auto power turn off {0}")] SET_POWER_STATE,
        [Description("set rs232 power off {0} data {1}")] SET_POWER_OFF_232,
        [Description("set cec power off data {0}")] SET_POWER_OFF_CEC,
        [Description("set rs232 power on {0} data {1}")] SET_POWER_ON_232,
        [Description("set cec power on data {0}")] SET_POWER_ON_CEC,
        [Description("test rs232 power off {0} data {1}")] TEST_POWER_OFF_232,
        [Description("test cec power off data {0}")] TEST_POWER_OFF_CEC,
        [Description("test rs232 power on {0} data {1}")] TEST_POWER_ON_232,
        [Description("test cec power on data {0}")] TEST_POWER_ON_CEC,
        [Description("get auto power timeout")] GET_POWER_TIMEOUT,
        [Description("get auto power turn off")] GET_POWER_STATE,
        [Description("get auto power off data")] GET_POWER_OFF_CMD,
        [Description("get auto power on data")] GET_POWER_ON_CMD,
        MAX_NUM,
    }

    /// <summary>
    /// The unit numbers each setting's options from 1.
    /// </summary>
    public enum RS232_CONFIG
    {
        /// <summary>
        /// The SETs are 0 to 4, the GETs 5 to 9, and MAX_NUM is 10.
        /// </summary>
        [Description("set auto power rs232 baud rate {0}")] SET_BAUD_RATE,
        [Description("set auto power rs232 data bits {0}")] SET_DATA_BITS,
        [Description("set auto power rs232 parity {0}")] SET_PARITY,
        [Description("set auto power rs232 stop bits {0}")] SET_STOP_BITS,
        [Description("set auto power rs232 terminator {0}")] SET_TERMINATOR,
        [Description("get auto power rs232 baud rate")] GET_BAUD_RATE,
        [Description("get auto power rs232 data bits")] GET_DATA_BITS,
        [Description("get auto power rs232 parity")] GET_PARITY,
        [Description("get auto power rs232 stop bits")] GET_STOP_BITS,
        [Description("get auto power rs232 terminator")] GET_TERMINATOR,
        MAX_NUM,
    }

    public enum OSD_MODE
    {
        /// <summary>
        /// EnumTryParse accepts "off" through the Description and "OFF" through the name, but not
        /// "Off", since both comparisons are exact.
        /// </summary>
        [Description("off")] OFF,
        [Description("on")] ON,
    }

    public enum HDCP_STATUS
    {
        /// <summary>
        /// This reads "No HDCP", whereas the matching HDCP_MODE member reads "Off". The "HDCP 1.4"
        /// and "HDCP 2.2" texts parse the same way in both enums.
        /// </summary>
        [Description("No HDCP")] NONE,
        [Description("HDCP 1.4")] HDCP_1_4,
        [Description("HDCP 2.2")] HDCP_2_2,
    }

    public enum HDCP_MODE
    {
        [Description("Off")] OFF,
        [Description("HDCP 1.4")] HDCP_1_4,
        [Description("HDCP 2.2")] HDCP_2_2,
    }

    public enum INPUT_TYPE
    {
        HDMI,
    }

    /// <summary>
    /// One member per output, A to D.
    /// </summary>
    public enum AUDIO_VALUE
    {
        A,
        B,
        C,
        D,
        /// <summary>
        /// This equals 4, the number of outputs.
        /// </summary>
        MAX_NUM,
    }

    public enum POWER_CTRL_TYPE
    {
        CEC,
        RS232,
        LAN,
        KEY,
    }

    public enum ROTATE_MODE
    {
        NONE,
        CLOCKWISE,
        ANTI_CLOCKWISE,
    }
}
