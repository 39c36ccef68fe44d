/*
 * Moves number strings between invariant-culture text in the source and current-culture text in
 * the view, with a fixed count of decimals on display; non-string or unparsable values pass
 * through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BrideVik
{
  public class NumberStringToCurrentCultureConverter : IValueConverter
  {
    public int DecimalsCount { get; set; } = 0;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is string stringValue)
      {
        if (double.TryParse(stringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsedValue))
        {
          // Example: with DecimalsCount 2, source "1234.5" shows as "1234.50" in en-US or
          // "1234,50" in de-DE.
          return parsedValue.ToString(GetFormat(), CultureInfo.CurrentCulture);
        }
      }

      return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is string stringValue)
      {
        if (double.TryParse(stringValue, NumberStyles.Any, CultureInfo.CurrentCulture, out var parsedValue))
        {
          // Written back in default invariant form, so the padded display decimals are not kept.
          return parsedValue.ToString(CultureInfo.InvariantCulture);
        }
      }

      return value;
    }

    private string GetFormat()
    {
      // DecimalsCount 3 gives the format "0.000".
      return "0." + new string('0', DecimalsCount);
    }
  }
}
