/*
 * Returns every bound value unchanged from Convert and null from ConvertBack, so only one-way
 * bindings get anything useful from this converter.
 */
using System;
using System.Windows.Media;
using System.Windows.Data;

namespace DriveMaster
{
    [ValueConversion(typeof(int), typeof(Brushes))]
    class BGConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
