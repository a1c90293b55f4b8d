/*
 * Turns an integer binding value into a bool for checkable controls, and back again, so several
 * radio-style controls can share one integer source. Convert compares the value against the
 * parameter's pipe-separated integers, or treats any non-zero value as true when no parameter is
 * given. ConvertBack writes the first listed integer into the source when a control becomes
 * checked.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Converter
{
    public class Int2BoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any target other than bool or bool? gets null instead of a value.
            if (targetType != typeof(bool) && targetType != typeof(bool?))
            {
                return null;
            }

            try
            {
                int nCondition = 0;
                if (parameter != null && !string.IsNullOrEmpty(parameter.ToString()))
                {
                    // Example: parameter "1|3" with value 3 gives true, and with value 2 gives
                    // false; a non-numeric item or value throws, and the catch returns false.
                    string[] paramArry = parameter.ToString().Split('|');
                    foreach (string item in paramArry)
                    {
                        nCondition = System.Convert.ToInt32(item);
                        if (System.Convert.ToInt32(value) == nCondition)
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    if (0 == System.Convert.ToInt32(value))
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With no value or no parameter there is nothing to map, so the source is left as it
            // is.
            if (value == null || parameter == null)
            {
                return Binding.DoNothing;
            }

            // Unchecking writes nothing back, so only the control being checked pushes its
            // parameter into the source, as one integer: the first value of a list such as "1|3".
            if (true == (bool)value)
            {
                return System.Convert.ToInt32(parameter.ToString().Split('|')[0]);
            }

            return Binding.DoNothing;
        }
    }
}
