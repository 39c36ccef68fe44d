using System;
using System.Globalization;
using System.Windows.Controls;

namespace BrideVik
{
  /// <summary>
  /// Checks if the input number is within the specfied range of minimum value to maximum value
  /// </summary>
  public class NumericRangeValidationRule : ValidationRule
  {
    /// <summary>
    /// Gets or sets the range minimum value
    /// </summary>
    public double? MinValue { get; set; }

    /// <summary>
    /// Gets or sets the range maximum value
    /// </summary>
    public double? MaxValue { get; set; }

    /// <summary>
    /// Gets or sets the max number of decimals allowed.
    /// </summary>
    public int? MaxDecimals { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to allow null values.
    /// </summary>
    public bool IsNullAllowed { get; set; } = false;

    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    public NumericRangeValidationRule()
      : this(null, null, null, true)
    {

    }

    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    /// <param name="minValue">The minimum value.</param>
    /// <param name="maxValue">The maximum value.</param>
    /// <param name="maxDecimals">The maximum number of decimals.</param>
    /// <param name="isNullAllowed">A value indicating whether to allow null value.</param>
    public NumericRangeValidationRule(double? minValue, double? maxValue, int? maxDecimals = null, bool isNullAllowed = false)
    {
      // Runs on raw text before conversion, and also when the target is first updated, so an
      // initial value is checked too.
      ValidatesOnTargetUpdated = true;
      ValidationStep = ValidationStep.RawProposedValue;

      MinValue = minValue;
      MaxValue = maxValue;
      IsNullAllowed = isNullAllowed;

      // Min and max must be given together; one without the other throws.
      if (MinValue == null)
      {
        if (MaxValue != null)
        {
          throw new NotSupportedException("Range incomplete");
        }
      }
      else
      {
        if (MaxValue == null)
        {
          throw new NotSupportedException("Range incomplete");
        }
      }

      MaxDecimals = maxDecimals;
    }

    /// <summary>
    /// Resets the values.
    /// </summary>
    /// <param name="minValue">The minimum value.</param>
    /// <param name="maxValue">The maximum value.</param>
    /// <param name="maxDecimals">The maximum number of decimals.</param>
    /// <param name="isNullAllowed">A value indicating whether to allow null value.</param>
    public void Reset(double? minValue, double? maxValue, int? maxDecimals = null, bool isNullAllowed = false)
    {
      MinValue = minValue;
      MaxValue = maxValue;
      IsNullAllowed = isNullAllowed;

      if (MinValue == null)
      {
        if (MaxValue != null)
        {
          throw new NotSupportedException("Range incomplete");
        }
      }
      else
      {
        if (MaxValue == null)
        {
          throw new NotSupportedException("Range incomplete");
        }
      }

      MaxDecimals = maxDecimals;
    }

    /// <summary>
    /// Gets the validation result
    /// </summary>
    /// <param name="value">The value to be validated.</param>
    /// <param name="cultureInfo">The culture to use in this rule.</param>
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      // With nulls allowed, null and the empty string pass before any parsing.
      if (IsNullAllowed)
      {
        if (value == null || (value is string && string.IsNullOrEmpty(value as string)))
        {
          return new ValidationResult(true, null);
        }
      }

      if (value == null)
      {
        return new ValidationResult(false, TextService.UiInstance.GetText("SharedControls.ValidationRules.MustBeANumber"));
      }

      if (value is string)
      {
        double valueAsDouble;
        // Only a sign and a decimal point are accepted, so group separators, exponents and
        // surrounding spaces fail parsing.
        if (double.TryParse(value as string, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, cultureInfo, out valueAsDouble))
        {
          return ValidateDouble(valueAsDouble);
        }
        else
        {
          return new ValidationResult(false, TextService.UiInstance.GetText("SharedControls.ValidationRules.MustBeANumber"));
        }
      }

      // Not a string
      try
      {
        double doubleValue = Convert.ToDouble(value);
        return ValidateDouble(doubleValue);
      }
      catch (Exception e)
      {
        AppTracer.WriteLine(e);
      }

      return new ValidationResult(false, TextService.UiInstance.GetText("SharedControls.ValidationRules.MustBeANumber"));
    }

    private ValidationResult ValidateDouble(double doubleValue)
    {
      // Extended value will accept any number
      if (MinValue == null && MaxDecimals == null)
      {
        return new ValidationResult(true, null);
      }

      // Extended value will accept any number
      if (MaxValue == null && MaxDecimals == null)
      {
        return new ValidationResult(true, null);
      }

      if (doubleValue < MinValue)
      {
        return new ValidationResult(false, GetMustBeWithinRangeMessage());
      }

      if (doubleValue > MaxValue)
      {
        return new ValidationResult(false, GetMustBeWithinRangeMessage());
      }

      if (MaxDecimals != null)
      {
        // Example: 1.25 with MaxDecimals 1 rounds to 1.2, which differs, so it fails; binary
        // doubles can make such comparisons inexact.
        if (Math.Round(doubleValue, (int)MaxDecimals) != doubleValue)
        {
          return new ValidationResult(false, GetPrecisionNotSupported());
        }
      }

      return new ValidationResult(true, null);
    }

    /// <summary>
    /// Override to change how the range limits appear in the error text.
    /// </summary>
    protected virtual string GetFormattedRangeValue(double rangeValue)
    {
      return Convert.ToString(rangeValue, CultureInfo.CurrentCulture);
    }

    private IMultiLanguageText GetMustBeWithinRangeMessage()
    {
      if (MinValue == null || MaxValue == null)
      {
        throw new NotSupportedException();
      }

      return TextService.UiInstance.GetParametrizedText("SharedControls.ValidationRules.RangeError", GetFormattedRangeValue((double)MinValue), GetFormattedRangeValue((double)MaxValue));
    }

    private IMultiLanguageText GetPrecisionNotSupported()
    {
      if (MaxDecimals == null)
      {
        throw new NotSupportedException();
      }

      return TextService.UiInstance.GetParametrizedText("SharedControls.ValidationRules.InvalidPrecision", ((int)MaxDecimals).ToString(CultureInfo.CurrentCulture));
    }
  }
}
