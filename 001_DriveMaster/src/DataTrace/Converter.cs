/*
 * WPF value converters for the data-trace bindings: one turns a hex color string into a
 * SolidColorBrush, one maps sample-time values to list positions and back, one maps the CPU enum
 * to a 0/1 index and back, and one maps each TRIG_MODE member to its localized text from the
 * Resources class. Each converter keeps no state, so one instance can serve any number of
 * bindings, and each result depends only on the value passed in.
 */
using static DorveDor.Enums;
using DriveMaster.Properties;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace DriveMaster.Src.DataTrace
{
    public class HexColorToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string hexColor = (String)value;
            // Blank or whitespace-only input falls back to a fixed color; each component is
            // formatted as two hex digits, so 56, 161 and 219 give "#38A1DB".
            if (hexColor.Trim() == "")
            {
                hexColor = string.Format("#{0:X2}{1:X2}{2:X2}", 56, 161, 219);
            }

            // FromHtml parses the HTML-style string into a System.Drawing color, and each channel
            // is then copied into a WPF Media color; a six-digit "#RRGGBB" string yields alpha
            // 255, so the brush is opaque.
            System.Drawing.Color sysColor = System.Drawing.ColorTranslator.FromHtml(hexColor);
            Color mediacolor = Color.FromArgb(sysColor.A, sysColor.R, sysColor.G, sysColor.B);

            return new SolidColorBrush(mediacolor);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    public class IndexToSampleTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The switch matches constant patterns against the boxed object, so only a boxed int
            // can match; any other type, or an unlisted number such as 30, leaves the index at 0,
            // the same position as time 1.
            int index = 0;
            switch (value)
            {
                case 1:
                    index = 0;
                    break;
                case 2:
                    index = 1;
                    break;
                case 3:
                    index = 2;
                    break;
                case 4:
                    index = 3;
                    break;
                case 5:
                    index = 4;
                    break;
                case 10:
                    index = 5;
                    break;
                case 20:
                    index = 6;
                    break;
                case 50:
                    index = 7;
                    break;
                case 100:
                    index = 8;
                    break;
                case 200:
                    index = 9;
                    break;
                case 500:
                    index = 10;
                    break;
            }
            return index;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Reverses Convert position by position, so 50 maps to 7 and 7 maps back to 50; an
            // out-of-range index or a non-int value falls to the default of 1.
            int sampleTime = 0;
            switch (value)
            {
                case 0:
                    sampleTime = 1;
                    break;
                case 1:
                    sampleTime = 2;
                    break;
                case 2:
                    sampleTime = 3;
                    break;
                case 3:
                    sampleTime = 4;
                    break;
                case 4:
                    sampleTime = 5;
                    break;
                case 5:
                    sampleTime = 10;
                    break;
                case 6:
                    sampleTime = 20;
                    break;
                case 7:
                    sampleTime = 50;
                    break;
                case 8:
                    sampleTime = 100;
                    break;
                case 9:
                    sampleTime = 200;
                    break;
                case 10:
                    sampleTime = 500;
                    break;
                default:
                    sampleTime = 1;
                    break;
            }
            return sampleTime;
        }
    }
    public class CpuToIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only CPU2 maps to 1 and every other CPU value maps to 0; the cast requires the bound
            // value to be a boxed CPU, otherwise it throws InvalidCastException.
            int index = 0;
            if ((CPU)value == CPU.CPU2)
            {
                index = 1;
            }
            return index;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only index 1 becomes CPU2 and any other int becomes CPU1, so the pair round-trips
            // for indexes 0 and 1; the unboxing cast requires a boxed int.
            CPU cpu = CPU.CPU1;
            if ((int)value == 1)
            {
                cpu = CPU.CPU2;
            }
            return cpu;
        }
    }
    public class IndexToTrigModeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Each enum member is looked up in the generated Resources class, so the text follows
            // the current UI culture; a value outside the seven listed members returns the empty
            // string.
            string index = "";
            switch ((TRIG_MODE)value)
            {
                case TRIG_MODE.自动模式:
                    index = Resources.自动模式;
                    break;
                case TRIG_MODE.上升沿触发:
                    index = Resources.上升沿触发;
                    break;
                case TRIG_MODE.下降沿触发:
                    index = Resources.下降沿触发;
                    break;
                case TRIG_MODE.双边沿触发:
                    index = Resources.双边沿触发;
                    break;
                case TRIG_MODE.超出误差带触发:
                    index = Resources.超出误差带触发;
                    break;
                case TRIG_MODE.落入误差带触发:
                    index = Resources.落入误差带触发;
                    break;
                case TRIG_MODE.外部同步输入触发:
                    index = Resources.外部同步输入触发;
                    break;
            }
            return index;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            System.Int32 sampleTime = 0;
            return sampleTime;
        }
    }
}
