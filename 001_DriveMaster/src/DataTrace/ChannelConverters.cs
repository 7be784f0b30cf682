using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DriveMaster.Src.DataTrace
{
    /// <summary>
    /// Whether a trace channel's curve is shown (bool ChShow/BitShow) to the on/off icon of its button.
    /// </summary>
    public class CurveShowToImageConverter : IValueConverter
    {
        private static readonly ImageSource _show = Load("on.png");
        private static readonly ImageSource _hide = Load("off.png");

        private static ImageSource Load(string name)
        {
            var image = new BitmapImage(new Uri("pack://application:,,,/Src/MechanicalAnalysis/Img/" + name));
            image.Freeze();
            return image;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool show && show ? _show : _hide;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// A group number that clashes with the units of its group (bool GroupConflict) to a red background.
    /// </summary>
    public class GroupConflictToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool conflict && conflict ? Brushes.LightCoral : Brushes.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
