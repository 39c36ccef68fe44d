using System;
using System.Net;
using System.Windows.Controls;

namespace BrideVik
{
  public class RtspUriValidationRule : ValidationRule
  {
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    public RtspUriValidationRule()
    {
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
        return new ValidationResult(false, TextService.UiInstance.GetText("SharedControls.ValidationRules.RtspUriValidation.InvalidUri"));
      }

      // A non-string value becomes null here and fails as an empty address.
      if (!IsValid(value as string))
      {
        return new ValidationResult(false, TextService.UiInstance.GetText("SharedControls.ValidationRules.RtspUriValidation.InvalidUri"));
      }
      else
      {
        return new ValidationResult(true, null);
      }
    }

    /// <summary>
    /// Verifies whether the given address is a valid 'Rtsp' protocol text or not
    /// </summary>
    public static bool IsValid(string? address)
    {
      try
      {
        // Detail messages are only traced; the user always sees the one generic invalid-address
        // text.
        bool valid = CheckRtspAddress(address, out string? errorMessage);
        if (!valid)
        {
          AppTracer.WriteLine(errorMessage);
        }

        return valid;
      }
      catch (Exception ex)
      {
        AppTracer.WriteLine(ex);
        return false;
      }
    }

    private static bool CheckRtspAddress(string? input, out string? error)
    {
      error = string.Empty;
      if (string.IsNullOrWhiteSpace(input))
      {
        error = "RTSP address is empty.";
        return false;
      }

      // Leading and trailing blanks are tolerated; checks run on the trimmed text.
      string trimmed = input.Trim();

      if (!trimmed.StartsWith("rtsp://", StringComparison.OrdinalIgnoreCase))
      {
        error = "RTSP address must start with rtsp://";
        return false;
      }

      if (!Uri.TryCreate(trimmed, UriKind.Absolute, out Uri? uri))
      {
        error = "RTSP address is not a valid absolute URI.";
        return false;
      }

      if (!string.Equals(uri.Scheme, "rtsp", StringComparison.OrdinalIgnoreCase))
      {
        error = "RTSP address must use the rtsp scheme.";
        return false;
      }

      if (string.IsNullOrWhiteSpace(uri.Host))
      {
        error = "RTSP address must contain a host.";
        return false;
      }

      // sanity check host (not containing spaces)
      if (!IPAddress.TryParse(uri.Host, out _) && uri.Host.Contains(" "))
      {
        error = "Host is invalid.";
        return false;
      }

      // enforce port range if explicitly provided
      int port = uri.Port;
      // Uri gives -1 when no port is written and the scheme has no default.
      if (port != -1 && (port < 1 || port > 65535))
      {
        error = "Port must be in the range 1..65535.";
        return false;
      }

      // validate userinfo if present, e.g. "user:pass@host"
      if (!string.IsNullOrEmpty(uri.UserInfo))
      {
        string? [] parts = uri.UserInfo.Split(':');
        // Only the user name is checked; a password or a missing colon is accepted.
        if (string.IsNullOrWhiteSpace(parts[0]))
        {
          error = "Username is invalid.";
          return false;
        }
      }

      // All checks passed
      return true;
    }
  }
}
