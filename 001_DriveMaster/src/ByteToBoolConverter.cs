/*
 * Implements a WPF value converter that ignores every argument and returns null in both
 * directions, so a binding using it always receives null.
 */
using System;

namespace DriveMaster
{
    public class ByteToBoolConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        public
        object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

}
