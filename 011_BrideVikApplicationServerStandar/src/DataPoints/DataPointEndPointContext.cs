#region Using Directives

using System;
using System.Globalization;
using BrideVik.EndPointAccessAdapter.Interfaces;

#endregion

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
  /// <summary>
  /// Equality and hash depend only on ContextId, so contexts built from different access contexts
  /// can still be equal.
  /// </summary>
  public class DataPointEndPointContext
  {
    /// <summary>
    /// Used for the Global type and as the fallback when the language or user needed for a context
    /// is empty.
    /// </summary>
    public const string GlobalContextId = "Global";

    #region Properties

    /// <summary>
    /// Gets the global context.
    /// </summary>
    public static readonly DataPointEndPointContext GlobalContext = new DataPointEndPointContext(DataPointAccessContext.GlobalContext, DataPointContextType.Global);

    /// <summary>
    /// Gets the full context in common language.
    /// </summary>
    public DataPointAccessContext AccessContext { get; }

    /// <summary>
    /// Gets the data point context type of the <see cref="ContextId" />.
    /// Specifies how properties within the context are named.
    /// </summary>
    public DataPointContextType ContextType { get; }

    /// <summary>
    /// Gets the instance-specific context name to be used when addressing properties on an end point.
    /// Contains context type and id (must not contain ':' or commas).
    /// Must be of maximum length 100.
    /// An empty string is equivalent to 'G'.
    /// For context 'L', the language abbreviation or 'D' is used as value ID. L:EN means language in English.
    /// For context 'U', the full user name is used as value ID. U:OP1\\WINDOWS_USER means user OP1\\WINDOWS_USER.
    /// For 'G', the value ID is not evaluated.
    /// </summary>
    public string ContextId { get; }

    #endregion Properties

    #region C'tor

    /// <summary>
    /// Initializes a new instance of the <see cref="DataPointEndPointContext" /> class.
    /// </summary>
    /// <param name="accessContext">The access context.</param>
    /// <param name="contextType">Context type: User, language or global.</param>
    public DataPointEndPointContext(DataPointAccessContext accessContext, DataPointContextType contextType)
    {
      if (accessContext == null)
        throw new ArgumentNullException(nameof(accessContext));
      AccessContext = accessContext;
      ContextType = contextType;
      // ContextId is fixed here and never null, because GetContextId always assigns a value or
      // throws.
      ContextId = GetContextId(accessContext, contextType);
    }

    #endregion C'tor

    #region Overrides of Object

    public override bool Equals(object obj)
    {
      DataPointEndPointContext other = obj as DataPointEndPointContext;
      if (other == null)
      {
        return false;
      }

      // Example: a Language context whose access context has no language has ContextId "Global",
      // so it equals GlobalContext.
      return other.ContextId == ContextId;
    }

    public override int GetHashCode()
    {
      return ContextId.GetHashCode();
    }

    #endregion Overrides of Object

    #region Methods

    public void GetLanguageIdAndUserForEndPoint(out string languageId, out string user)
    {
      switch (ContextType)
      {
        case DataPointContextType.Global:
          // Unlike the DataPointAccessContext overload, unused parts are empty strings here, not
          // null.
          languageId = "";
          user = "";
          break;

        case DataPointContextType.Language:
          languageId = AccessContext.LanguageId;
          user = "";
          break;

        case DataPointContextType.User:
          languageId = "";
          user = AccessContext.FullyQualifiedUserName;
          break;

        default:
          throw new ArgumentOutOfRangeException(nameof(ContextType), ContextType, null);
      }
    }

    /// <summary>
    /// Examples: language "EN" gives "L:EN", and user "OP1\admin" gives "U:OP1\admin". An empty
    /// language or user falls back to "Global".
    /// </summary>
    public static string GetContextId(DataPointAccessContext context, DataPointContextType dataPointContextType)
    {
      if (context == null)
      {
        throw new ArgumentNullException(nameof(context));
      }

      string contextId;
      switch (dataPointContextType)
      {
        case DataPointContextType.Global:
          contextId = GlobalContextId;
          break;

        case DataPointContextType.Language:
          if (string.IsNullOrEmpty(context.LanguageId))
          {
            contextId = GlobalContextId;
          }
          else
          {
            contextId = "L:" + context.LanguageId;
          }
          break;

        case DataPointContextType.User:
          if (string.IsNullOrEmpty(context.FullyQualifiedUserName))
          {
            contextId = GlobalContextId;
          }
          else
          {
            contextId = "U:" + context.FullyQualifiedUserName;
          }
          break;

        default:
          throw new ArgumentOutOfRangeException();
      }
      return contextId;
    }

    /// <summary>
    /// Gets language and user from context id.
    /// </summary>
    /// <param name="contextId">The context id.</param>
    /// <param name="language">Returns the language or empty string.</param>
    /// <param name="user">Returns the user or empty string.</param>
    public static void GetLanguageAndUserFromContextId(string contextId, out string language, out string user)
    {
      language = "";
      user = "";
      // The exact, case-sensitive "Global", an empty or null id, and an id too short to carry a
      // prefix count as the global context.
      if (contextId != GlobalContextId && contextId != null && contextId.Length >= 2)
      {
        // A leading "U" or "u" marks a user, and anything else is read as a language. Substring(2)
        // drops the two-character prefix, so "L:EN" yields "EN".
        if (contextId.StartsWith("U", true, CultureInfo.InvariantCulture))
        {
          user = contextId.Substring(2);
        }
        else
        {
          language = contextId.Substring(2);
        }
      }
    }

    #endregion Methods
  }
}
