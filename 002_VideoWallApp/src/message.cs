/*
 * Message texts shown to the user, such as the timeout the main view model's checker posts;
 * UNIT_DISCONNECTED has a {0} slot for string.Format, and the fields are static but writable.
 */
namespace VideoWallApp
{
    public class Message
    {
        public static string INIT_TIMEOUT = "Initial timeout.";
        public static string DISCONNECT_UNIT = "Please disconnect first.";
        public static string INSERT_USB = "Please insert usb to the machine.";
        public static string SEARCH_CONNECT = "Please search and connect again ";
        public static string UNIT_DISCONNECTED = "{0} is disconnected.";
        public static string UNIT_ALREADY_SELECTED = "Unit is already selected.";
        public static string UNIT_OUT_OF_RANGE = "Out of range.";
        public static string ID_CONFLICT = "ID is Conflict.";
    }
}
