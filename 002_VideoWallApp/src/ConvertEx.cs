/*
 * Maps bools to "on"/"off" text and back; any string except case-insensitive "on" reads false.
 */
using System;

namespace VideoWallApp
{
	public class ConvertEx
	{
		public static string BoolToSwitch(bool value)
		{
			return value ? "on" : "off";
		}

		public static bool SwitchToBool(string value)
		{
			return value.Equals("on", StringComparison.OrdinalIgnoreCase);
		}
	}
}
