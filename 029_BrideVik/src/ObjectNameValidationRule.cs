/*
 * Rejects object names that are empty or contain a character from
 * ObjectNameUtilities.GetInvalidObjectNameTokens, naming the offending character in the error
 * text. AddValidation attaches a new instance to a TextBox's Text binding, and the rule then
 * checks the typed text before conversion.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace BrideVik
{
  /// <summary>
  /// Validates an Object Name
  /// </summary>
  public class ObjectNameValidationRule : ValidationRule
  {
    private const int MinimumCharacters = 1;

    public ObjectNameValidationRule()
    {
      // RawProposedValue runs the rule on the text as typed, before any converter or source
      // update.
      ValidationStep = ValidationStep.RawProposedValue;
    }

    public static void AddValidation(TextBox textBox)
    {
      BindingExpression binding = textBox.GetBindingExpression(TextBox.TextProperty);
      // A TextBox whose Text is not bound gets no validation and no error.
      if (binding == null)
      {
        return;
      }

      // Each call adds another instance, so calling it twice on one TextBox runs the rule twice.
      binding.ParentBinding.ValidationRules.Add(new ObjectNameValidationRule());
    }

    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      // Non-string values also fail here, because `as string` yields null for them; past this
      // point the value is always a non-empty string.
      if (string.IsNullOrEmpty(value as string))
      {
        IMultiLanguageText noInputErrorMessage = TextService.UiInstance.GetParametrizedText("SharedControls.ValidationRules.RequiredValidationRule.InputRequired", MinimumCharacters);
        return new ValidationResult(false, noInputErrorMessage);
      }

      if (value is string input)
      {
        if (string.IsNullOrEmpty((string?)value) || input.Length < MinimumCharacters)
        {
          IMultiLanguageText noInputErrorMessage = TextService.UiInstance.GetParametrizedText("SharedControls.ValidationRules.RequiredValidationRule.InputRequired", MinimumCharacters);
          return new ValidationResult(false, noInputErrorMessage);
        }

        // The error names the first invalid character found.
        char? invalidChar = ContainsChars(input, ObjectNameUtilities.GetInvalidObjectNameTokens());
        if (invalidChar != null)
        {
          var errorMessage = TextService.UiInstance.GetParametrizedText("SharedControls.ValidationRules.ObjectNameValidationRule.InvalidCharacter", invalidChar.Value.ToString(CultureInfo.CurrentCulture));
          return new ValidationResult(false, errorMessage);
        }
      }

      return new ValidationResult(true, null);
    }

    private char? ContainsChars(string text, System.Collections.Generic.IEnumerable<char> chars)
    {
      // Characters are tried in the token list's order, so the reported one is the first listed
      // token present, not the first in the text: with tokens '/', '\' and text "a\b/c", '/' is
      // reported.
      foreach (char c in chars)
      {
        if (text.Contains(c))
        {
          return c;
        }
      }

      return null;
    }
  }
}
