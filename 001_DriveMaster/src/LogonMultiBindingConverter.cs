using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace DriveMaster
{
    /// <summary>
    /// The text of a port node in the device tree from (index, remark, device type, port number):
    /// "1.Remark[DeviceType][COM3]"; a value not (yet) bound is left empty.
    /// </summary>
    public class LogonMultiBindingConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object[] v = values.Select(x => x == DependencyProperty.UnsetValue ? "" : x).ToArray();
            return string.Format("{0}.{1}[{2}][COM{3}]", v[0], v[1], v[2], v[3]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
