/*
 * Identifies who is accessing data points by a language id and a user name, which the constructor
 * builds from a remote-user-or-device part and a local user part. The shared GlobalContext has no
 * language and a fixed system user. Equality and hashing treat null and empty strings as the same
 * value. GetLanguageIdAndUserForEndPoint narrows the pair to what a global, language or user
 * context needs.
 */
#region Using Directives

using System;
using BrideVik.EndPointAccessAdapter.Interfaces;

#endregion

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
  public class DataPointAccessContext
  {
    #region Public properties

    // Global context is not dependant on language and user
    public static readonly DataPointAccessContext GlobalContext = new DataPointAccessContext(null, "{96279AB8-DD3C-42A5-BDD3-445A6CCCD1F4}", "{E9AA6199-22B5-4CBF-B004-937A5AE60AA6}");
    /// <summary>
    /// The two fixed ids of GlobalContext joined with a backslash, since both are non-empty.
    /// </summary>
    public static string FullyQualifiedSystemUserName => GlobalContext.FullyQualifiedUserName;

    #endregion Public properties

    #region C'tor

    public DataPointAccessContext(string languageId, string remoteUserOrOperatorDeviceName, string localUserName)
    {
      LanguageId = languageId;
      FullyQualifiedUserName = BuildFullyQualifiedUser(remoteUserOrOperatorDeviceName, localUserName);
    }

    /// <summary>
    /// Joins the parts with one backslash, so "OP1" and "WINDOWS_USER" give OP1\WINDOWS_USER. If
    /// one part is null or empty, the other is returned alone; if both are, the remote part (null
    /// or empty) is returned.
    /// </summary>
    private static string BuildFullyQualifiedUser(string remoteUserOrOperatorDeviceName, string localUserName)
    {
      if (string.IsNullOrEmpty(localUserName))
        return remoteUserOrOperatorDeviceName;
      if (string.IsNullOrEmpty(remoteUserOrOperatorDeviceName))
        return localUserName;
      return remoteUserOrOperatorDeviceName + '\\' + localUserName;
    }

    #endregion C'tor

    #region Overrides of Object

    public override bool Equals(object obj)
    {
      return Equals((DataPointAccessContext)obj);
    }

    private bool Equals(DataPointAccessContext other)
    {
      return StringEqualsConsiderNull(LanguageId, other.LanguageId) &&
             StringEqualsConsiderNull(FullyQualifiedUserName, other.FullyQualifiedUserName);
    }

    /// <summary>
    /// Null and empty strings hash alike, matching Equals, so contexts that differ only by null
    /// versus empty share a hash.
    /// </summary>
    public override int GetHashCode()
    {
      unchecked
      {
        // 397 spreads the language hash before the XOR, and a null or empty part contributes 0.
        return ((!string.IsNullOrEmpty(LanguageId) ? LanguageId.GetHashCode() : 0) * 397) ^ (!string.IsNullOrEmpty(FullyQualifiedUserName) ? FullyQualifiedUserName.GetHashCode() : 0);
      }
    }

    #endregion Overrides of Object

    #region Public methods

    /// <summary>
    /// Returns only the value the context type addresses and null for the other; an undefined enum
    /// value throws.
    /// </summary>
    public void GetLanguageIdAndUserForEndPoint(DataPointContextType contextType, out string languageId, out string user)
    {
      switch (contextType)
      {
        case DataPointContextType.Global:
          languageId = null;
          user = null;
          break;

        case DataPointContextType.Language:
          languageId = LanguageId;
          user = null;
          break;

        case DataPointContextType.User:
          languageId = null;
          user = FullyQualifiedUserName;
          break;

        default:
          throw new ArgumentOutOfRangeException(nameof(contextType), contextType, null);
      }
    }

    #endregion Public methods

    #region Non-public methods

    /// <summary>
    /// Treats null and empty as equal; otherwise the comparison is ordinal and case-sensitive, so
    /// "EN" and "en" differ.
    /// </summary>
    private static bool StringEqualsConsiderNull(string s1, string s2)
    {
      if (string.IsNullOrEmpty(s1) && string.IsNullOrEmpty(s2))
      {
        return true;
      }

      return string.Equals(s1, s2);
    }

    #endregion Non-public methods

    #region Public properties

    public string LanguageId { get; }
    public string FullyQualifiedUserName { get; }

    #endregion Public properties
  }
}
