using System;
using System.Windows;
using System.Windows.Data;

namespace BrideVik
{
  /// <summary>
  /// Extends the Microsoft BooleanToVisibilityConverter with the capability of using a parameter to determine how the visibility is shown.
  /// </summary>
  public class ExtendedBooleanToVisibilityConverter : IValueConverter
  {
    public bool UseHidden { get; set; }
    public bool Invert { get; set; }

    /// <summary>
    /// Convert the boolean value with input parameter to a Visibility
    /// </summary>
    public virtual object? Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // With no parameter, true shows; a parameter "false" shows on false. Invert then flips the
      // result again.
      bool inverse = parameter == null ? true : bool.Parse(parameter as string);
      // Throws if value is not a bool, including null.
      bool isVisible = (bool)value == inverse;

      if (Invert)
      {
        isVisible = !isVisible;
      }

      return isVisible
          ? Visibility.Visible
          : UseHidden ? Visibility.Hidden : Visibility.Collapsed;
    }

    public virtual object? ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Parse visibility value from the parameter
      Visibility parameterVisibilityValue = (Visibility)Enum.Parse(typeof(Visibility), parameter as string);

      // Parse visibility value from the argument
      Visibility visibility = (Visibility)value;

      // True only when the visibility equals the one named by the parameter.
      return parameterVisibilityValue != visibility
          ? false
          : true;
    }
  }
}
