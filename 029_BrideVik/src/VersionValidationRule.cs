using System;
using System.Windows.Controls;

namespace BrideVik
{
  public class VersionValidationRule : ValidationRule
  {
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    public VersionValidationRule()
    {
      // The typed text is checked as entered, before any converter runs.
      ValidationStep = ValidationStep.RawProposedValue;
    }

    /// <summary>
    /// Gets the validation result
    /// </summary>
    /// <param name="value">The value to be validated.</param>
    /// <param name="cultureInfo">The culture to use in this rule.</param>
    public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
    {
      if (value == null)
      {
        return new ValidationResult(false, TextService.UiInstance.GetText("SharedControls.ValidationRules.VersionValidation.NotAVersion"));
      }

      if (value is string)
      {
        if (string.IsNullOrEmpty((string)value))
        {
          return new ValidationResult(false, TextService.UiInstance.GetText("SharedControls.ValidationRules.VersionValidation.NotAVersion"));
        }

        // Example: "1" fails because at least two components are needed, "1.2.3" passes, and
        // "1.-2" fails.
        if (!Version.TryParse((string)value, out Version? _))
        {
          return new ValidationResult(false, TextService.UiInstance.GetText("SharedControls.ValidationRules.VersionValidation.NotAVersion"));
        }
      }
      else
      {
        // A value that is not a string, even a Version object, is rejected outright.
        return new ValidationResult(false, TextService.UiInstance.GetText("SharedControls.ValidationRules.VersionValidation.NotAVersion"));
      }

      return new ValidationResult(true, null);
    }
  }
}
