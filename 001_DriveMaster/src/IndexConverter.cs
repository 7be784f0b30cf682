/*
 * Converts a ListView row container into the text of its 1-based position, for showing row
 * numbers; converting back is not supported.
 */
namespace DriveMaster
{
    using System.Windows.Controls;

    public class IndexConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type TargetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be the ListViewItem itself, not its data item, or this cast
            // throws.
            var item = (ListViewItem)value;
            var lv = ItemsControl.ItemsControlFromItemContainer(item) as ListView;

            // The generator index is 0-based, so the first row shows "1" and the fifth "5".
            return (lv.ItemContainerGenerator.IndexFromContainer(item) + 1).ToString();
        }

        public object ConvertBack(object value, System.Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }

    }    // esac class IndexConverter

} // esac namespace DriveMaster
