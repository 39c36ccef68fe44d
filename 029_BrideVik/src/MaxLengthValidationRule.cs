using System.Globalization;
using System.Windows.Controls;

namespace BrideVik
{
  /// <summary>
  /// Checks if the input string size length
  /// </summary>
  public class MaxLengthValidationRule : ValidationRule
  {
    /// <summary>
    /// Gets or sets the maximum length
    /// </summary>
    public int MaxLength { get; set; }

    /// <summary>
    /// Gets the validation result
    /// </summary>
    /// <param name="value">The value to be validated.</param>
    /// <param name="cultureInfo">The culture to use in this rule.</param>
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      // Non-string values, including null, always pass; only strings longer than MaxLength fail,
      // so a length equal to MaxLength is valid.
      if (value is string input && input.Length > MaxLength)
      {
        var errorMessage = TextService.UiInstance.GetParametrizedText("SharedControls.ValidationRules.MaxLengthValidationRule.MaxLengthExceeded", MaxLength);
        return new ValidationResult(false, errorMessage);
      }

      return ValidationResult.ValidResult;
    }
  }
}
