using System.Globalization;
using System.Windows.Controls;

namespace BrideVik
{
  /// <summary>
  /// Validates an input minimum characters specified
  /// </summary>
  public class RequiredValidationRule : ValidationRule
  {
    private readonly int MinimumCharacters;

    /// <summary>
    /// Initializes a new instance with string.
    /// </summary>
    /// <param name="minimumCharacters">The minimum number of characters.</param>
    public RequiredValidationRule(int minimumCharacters = 1)
    {
      MinimumCharacters = minimumCharacters;
      ValidationStep = ValidationStep.RawProposedValue;
    }

    /// <summary>
    /// Gets the validation result
    /// </summary>
    /// <param name="value">The value to be validated.</param>
    /// <param name="cultureInfo">The culture to use in this rule.</param>
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      // Null fails, but any non-string value passes unchecked.
      if (value == null)
      {
        IMultiLanguageText noInputErrorMessage = TextService.UiInstance.GetParametrizedText("SharedControls.ValidationRules.RequiredValidationRule.InputRequired", MinimumCharacters);
        return new ValidationResult(false, noInputErrorMessage);
      }

      if (value is string input)
      {
        // Length counts UTF-16 characters, so whitespace-only text meets the minimum.
        if (string.IsNullOrEmpty((string?)value) || input.Length < MinimumCharacters)
        {
          IMultiLanguageText noInputErrorMessage = TextService.UiInstance.GetParametrizedText("SharedControls.ValidationRules.RequiredValidationRule.InputRequired", MinimumCharacters);
          return new ValidationResult(false, noInputErrorMessage);
        }
      }

      return new ValidationResult(true, null);
    }
  }
}
