using System;
using System.Windows;
using System.Windows.Data;

namespace BrideVik
{
  /// <summary>
  /// Converter intended for radio button enumeration options
  /// </summary>
  public class EnumToBooleanConverter : IValueConverter
  {
    /// <summary>
    /// Convert the enumeration binding value with input parameter to a boolean
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Check to see if a requirement to perform a conversion
      if (value == null || parameter == null)
      {
        return DependencyProperty.UnsetValue;
      }

      // Validate the value is a defined enumeration member
      if (!Enum.IsDefined(value.GetType(), value))
      {
        return DependencyProperty.UnsetValue;
      }

      object parameterValue;
      if (parameter.GetType() == value.GetType())
      {
        parameterValue = parameter;
      }
      else
      {
        // Extract the out value from the parameter
        var parameterString = parameter as string;
        // Parsing is case sensitive; a non-string parameter or an unknown name throws.
        parameterValue = Enum.Parse(value.GetType(), parameterString);
      }

      // Final conversion
      return parameterValue.Equals(value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Check to see if a requirement to perform a conversion
      if (value == null || parameter == null)
      {
        return DependencyProperty.UnsetValue;
      }

      object parameterValue;
      if (parameter.GetType().IsEnum)
      {
        parameterValue = parameter;
      }
      else
      {
        // Extract the out value from the parameter
        var parameterString = parameter as string;
        // The enum type here comes from the binding target type, so a string parameter parses
        // as a member name of that enumeration.
        parameterValue = Enum.Parse(targetType, parameterString);
      }

      // Final conversion
      return value is bool && (bool)value ? parameterValue : DependencyProperty.UnsetValue;
    }
  }
}
