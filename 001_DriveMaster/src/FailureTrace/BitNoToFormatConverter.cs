using System;
using System.Globalization;
using System.Windows.Data;

namespace DriveMaster.Src.FailureTrace
{
    /// <summary>
    /// The number of an internal IO bit to the two-digit label of its colour box ("00".."31").
    /// </summary>
    public class BitNoToFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int no ? no.ToString("D2") : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
