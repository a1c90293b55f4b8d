using System;
using System.ComponentModel;
using System.IO.Ports;

namespace Utility
{
    public static class EnumHelper
    {
        /// <summary>
        /// The member's [Description], or its name when it has none.
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = (field == null) ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return (attribute == null) ? value.ToString() : attribute.Description;
        }

        /// <summary>
        /// Finds the member whose description or name is the text; result is left alone when none is.
        /// </summary>
        public static bool EnumTryParse<T>(string text, ref T result) where T : struct
        {
            foreach (T item in Enum.GetValues(typeof(T)))
            {
                var member = (Enum)(object)item;
                if (member.GetEnumDescription() == text || member.ToString() == text)
                {
                    result = item;
                    return true;
                }
            }
            return false;
        }
    }

    public static class Common
    {
        public static string[] SplitString(string text, char[] separators)
        {
            return text.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    public static class ComPortHelper
    {
        public static string[] GetPortNames()
        {
            return SerialPort.GetPortNames();
        }
    }
}
