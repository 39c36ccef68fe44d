/*
 * Flips a boolean in both binding directions, so a bound property shows the opposite of its bool
 * source and writes the opposite back.
 */
using System;
using System.Windows.Data;

namespace BrideVik
{
  [ValueConversion(typeof(bool), typeof(bool))]
  public class InverseBooleanConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Only Convert checks the target type; both bool and nullable bool targets are accepted.
      if (targetType != typeof(bool) && targetType != typeof(bool?))
      {
        throw new InvalidOperationException("The target must be a boolean");
      }

      return !(bool)value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return !(bool)value;
    }
  }
}
