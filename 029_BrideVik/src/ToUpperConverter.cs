/*
 * One-way converter that upper-cases strings and passes every other value through unchanged;
 * converting back always throws NotSupportedException.
 */
using System;
using System.Windows.Data;

namespace BrideVik
{
  internal class ToUpperConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (!(value is string inputString))
      {
        return value;
      }

      // Casing follows CurrentCulture, not the binding's culture argument.
      return inputString.ToUpper(System.Globalization.CultureInfo.CurrentCulture);
    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
