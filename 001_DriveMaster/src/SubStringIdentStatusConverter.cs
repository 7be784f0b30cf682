/*
 * Convert returns the text between the first colon and any "(" in the value, for example
 * "State:Ready(2)" gives "Ready". With no colon before "(" it returns an empty string, and
 * ConvertBack always returns 0.
 */
using System;
using System.Windows.Data;

namespace DriveMaster
{
    public class SubStringIdentStatusConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            string[] s1 = value.ToString().Split('(');
            var s = s1[0].Split(':');
            var sResult = "";
            if (s.Length >= 2)
            {
                sResult = s[1];
            }
            return sResult;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var iValue = 0;
            return iValue;
        }
    }
}
