/*
 * Picks the icon image for a PDO direction when used in a WPF binding. RXPDO gets the receive
 * picture and every other value gets the transmit picture, both loaded from pack URIs in the
 * application.
 */
using static DorveDor.Enums;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace DriveMaster.Src.EtherCATMonitor
{
    /// <summary>
    /// 将PDO类型转换为示意图
    /// </summary>
    public class CurveShowToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed OBJ_READ, because the unboxing cast fails on anything
            // else, including null.
            OBJ_READ showType = (OBJ_READ)value;
            if (showType == OBJ_READ.RXPDO)
            {
                return new BitmapImage(new Uri("pack://application:,,,/Src/EtherCATMonitor/Img/Receive.png"));
            }
            else
            {
                // Any value other than RXPDO lands here, not just the transmit kind.
                return new BitmapImage(new Uri("pack://application:,,,/Src/EtherCATMonitor/Img/Transmit.png"));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
