/*
 * Keeps one fixed table that pairs each diagnosis error type with a message number and a derived
 * message id, and answers lookups against it in both directions. The static constructor fills the
 * table once, before any member is used. Every id is the number plus an offset of 10^18, so the
 * number and id ranges checked by the IsDiagnosisError methods move together. Separate switches
 * map an object type to its property-id enum type and to the error flag that the error manager ORs
 * into its active mask.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Interfaces;

#endregion

namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
  /// <summary>
  /// Diagnosis utilities.
  /// </summary>
  public static class DiagnosisUtilities
  {
    #region Private methods

    /// <summary>
    /// Static c'tor.
    /// </summary>
    static DiagnosisUtilities()
    {
      // Item1 is the error type, Item2 its number and Item3 the id derived from that number; for
      // example, EndPoint gets 500100 and 1000000000000500100. UnknownError takes the lowest
      // number of the range, 500000.
      m_ErrorNumbersAndIds = new[]
                             {
                               CreateNumberTuple(DiagnosisErrorTypes.UnknownError, m_MinSystemErrorMessageNumber),
                               CreateNumberTuple(DiagnosisErrorTypes.EndPoint, 500100),
                               CreateNumberTuple(DiagnosisErrorTypes.OperatorDevice, 500200),
                               CreateNumberTuple(DiagnosisErrorTypes.MessageSystem, 500300),
                               CreateNumberTuple(DiagnosisErrorTypes.Trigger, 500400),
                               CreateNumberTuple(DiagnosisErrorTypes.DataPointConnection, 500500),
                               CreateNumberTuple(DiagnosisErrorTypes.Script, 500600),
                               CreateNumberTuple(DiagnosisErrorTypes.DataPointRecording, 500700),
                               CreateNumberTuple(DiagnosisErrorTypes.RecipeManagement, 500800)
                             };
    }

    #endregion Private methods

    #region Public methods

    /// <summary>
    /// Gets the PropID type by diagnosis object name.
    /// </summary>
    /// <param name="diagnosisObjectType">The diagnosis object type.</param>
    /// <returns>The PropId type.</returns>
    public static Type GetPropertyIdsType(DiagnosisObjectType diagnosisObjectType)
    {
      // Maps each object type to the enum whose values name its diagnosis properties, so an
      // integer property id can be read as a named value. None has no such enum and yields null,
      // and a value outside the enum throws.
      switch (diagnosisObjectType)
      {
        case DiagnosisObjectType.None:
          return null;

        case DiagnosisObjectType.EndPoint:
          return typeof(EndPointPropertyIdType);

        case DiagnosisObjectType.OperatorDevice:
          return typeof(OperatorDeviceAppManagerRequestPropertyIdType);

        case DiagnosisObjectType.OverallDataPointRecording:
          return typeof(OverallDataPointRecordingPropertyIdType);

        case DiagnosisObjectType.MessageSystem:
          return typeof(MessageSystemPropertyIdType);

        case DiagnosisObjectType.ExtendedFunctions:
          return typeof(ExtendedFunctionsPropertyIdType);

        case DiagnosisObjectType.DataPointRecording:
          return typeof(DataPointRecordingPropertyIdType);

        case DiagnosisObjectType.RecipeManagement:
          return typeof(RecipeManagementPropertyIdType);

        default:
          throw new ArgumentOutOfRangeException(nameof(diagnosisObjectType), diagnosisObjectType, null);
      }
    }

    /// <summary>
    /// Gets the error message ID by error type. For alert messages the error message ID is
    /// <see cref="SystemLanguageConnectorHelper.GetLanguageDependantDataPointId" /> of BrideVikSystem.MessageSystem.Alert.[ErrorMessageID]
    /// </summary>
    /// <param name="errorType">Type of the set error.</param>
    /// <returns>The error message ID.</returns>
    public static long? GetErrorMessageId(DiagnosisErrorTypes errorType)
    {
      // Linear search of the table; an error type with no entry, such as None, gives null rather
      // than throwing.
      return m_ErrorNumbersAndIds?.FirstOrDefault(a => a.Item1 == errorType)?.Item3;
    }

    /// <summary>
    /// Gets the error message number by error type. For alert messages the error message number is
    /// <see cref="SystemLanguageConnectorHelper.GetIdentifierString" /> of BrideVikSystem.MessageSystem.Alert.[ErrorMessageID]
    /// </summary>
    /// <param name="errorType">Type of the set error.</param>
    /// <returns></returns>
    public static int? GetErrorMessageNumber(DiagnosisErrorTypes errorType)
    {
      // Same lookup as GetErrorMessageId but returns the number; for example, Script gives 500600.
      return m_ErrorNumbersAndIds?.FirstOrDefault(a => a.Item1 == errorType)?.Item2;
    }

    /// <summary>
    /// Gets all system error message numbers.
    /// </summary>
    /// <returns>List of system error message numbers.</returns>
    public static List<int> GetAllSystemErrorNumbers()
    {
      // Each call builds a new list of all nine numbers in table order, so callers can change it
      // without touching the table.
      return m_ErrorNumbersAndIds.Select(a => a.Item2).ToList();
    }

    /// <summary>
    /// Gets all system error messages.
    /// </summary>
    /// <returns>List of system error message IDs.</returns>
    public static List<long> GetAllSystemErrorIds()
    {
      // Ids come out in the same order as GetAllSystemErrorNumbers, so the two lists line up index
      // by index.
      return m_ErrorNumbersAndIds.Select(a => a.Item3).ToList();
    }

    /// <summary>
    /// Determines whether the specific error number is a diagnosis error number.
    /// </summary>
    /// <param name="errorNumber">The error number.</param>
    /// <returns></returns>
    public static bool IsDiagnosisErrorByErrorNumber(int errorNumber)
    {
      // This inclusive range is wider than the table, so 550000 or 600000 pass even though no
      // error type uses them.
      return errorNumber >= m_MinSystemErrorMessageNumber && errorNumber <= m_MaxSystemErrorMessageNumber;
    }

    public static bool IsDiagnosisErrorByErrorId(long id)
    {
      // Both bounds use the same offset as GetSystemErrorMessageId, so for any int n, checking the
      // id built from n gives the same answer as checking n.
      return id >= m_MinSystemErrorMessageId && id <= m_MaxSystemErrorMessageId;
    }

    private static long GetSystemErrorMessageId(int errorNumber)
    {
      // The sum cannot overflow a long for any int input.
      return 1000000000000000000L + errorNumber;
    }

    public static DiagnosisErrorTypes? GetDiagnosisErrorTypeById(long id)
    {
      // Reverse of GetErrorMessageId: 1000000000000500700 yields DataPointRecording, and any id
      // not in the table yields null.
      return m_ErrorNumbersAndIds.FirstOrDefault(a => a.Item3 == id)?.Item1;
    }

    /// <summary>
    /// Picks the flag the error manager adds to its active error mask. ExtendedFunctions errors are
    /// split by property id, so script, trigger action and data point connection errors each set a
    /// different flag, and any other property id throws.
    /// </summary>
    internal static DiagnosisErrorTypes GetActiveErrorType(DiagnosisObjectType objectType, int errorPropertyId)
    {
      switch (objectType)
      {
        case DiagnosisObjectType.None:
          return DiagnosisErrorTypes.None;

        case DiagnosisObjectType.EndPoint:
          return DiagnosisErrorTypes.EndPoint;

        case DiagnosisObjectType.OperatorDevice:
          return DiagnosisErrorTypes.OperatorDevice;

        case DiagnosisObjectType.OverallDataPointRecording:
          return DiagnosisErrorTypes.DataPointRecording;

        case DiagnosisObjectType.MessageSystem:
          return DiagnosisErrorTypes.MessageSystem;

        case DiagnosisObjectType.ExtendedFunctions:
          switch ((ExtendedFunctionsPropertyIdType)errorPropertyId)
          {
            case ExtendedFunctionsPropertyIdType.ScriptLastErrorText:
              return DiagnosisErrorTypes.Script;

            case ExtendedFunctionsPropertyIdType.TriggerActionLastErrorText:
              return DiagnosisErrorTypes.Trigger;

            case ExtendedFunctionsPropertyIdType.DataPointConnectionLastErrorText:
              return DiagnosisErrorTypes.DataPointConnection;

            default:
              throw new ArgumentOutOfRangeException(nameof(errorPropertyId), errorPropertyId, null);
          }

        case DiagnosisObjectType.RecipeManagement:
          return DiagnosisErrorTypes.RecipeManagement;

        default:
          throw new ArgumentOutOfRangeException(nameof(objectType), objectType, null);
      }
    }

    /// <summary>
    /// Builds one table row, deriving the id from the number so the two cannot drift apart.
    /// </summary>
    private static Tuple<DiagnosisErrorTypes, int, long> CreateNumberTuple(
      DiagnosisErrorTypes errorType, int errorNumber)
    {
      return new Tuple<DiagnosisErrorTypes, int, long>(
        errorType, errorNumber, GetSystemErrorMessageId(errorNumber));
    }

    #endregion Public methods

    #region Non-public fields

    private static readonly Tuple<DiagnosisErrorTypes, int, long>[] m_ErrorNumbersAndIds;

    private const int m_MinSystemErrorMessageNumber = 500000;
    private const int m_MaxSystemErrorMessageNumber = 600000;

    private const long m_MinSystemErrorMessageId = 1000000000000000000L + m_MinSystemErrorMessageNumber;
    private const long m_MaxSystemErrorMessageId = 1000000000000000000L + m_MaxSystemErrorMessageNumber;

    #endregion Non-public fields
  }
}
