/*
 * Binding converter that shows a value as the label 补偿值 followed by the value in square brackets.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DriveMaster.Src.ErrorCompensat
{
   public class UnitTextConverter : IValueConverter
{
  /// <summary>
  /// A non-string value becomes null under as and prints as empty brackets.
  /// </summary>
  public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
  {
        return string.Format("{0}[{1}]", "补偿值", value as string);
  }

  /// <summary>
  /// Only one-way binding is supported.
  /// </summary>
  public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
  {
    throw new System.NotImplementedException();
  }
}
}
