using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
  /// <summary>
  /// Handles all incoming and outgoing error log items: Detected, active and confirmed errors.
  /// </summary>
  public class DiagnosisErrorLogItemManager
  {
    /// <summary>
    /// m_NextId starts at 0, so the first registered error gets Id 1.
    /// </summary>
    internal DiagnosisErrorLogItemManager()
    {
      m_ActiveErrors = new List<DiagnosisErrorLogItem>();
      m_ActiveErrorIds = new HashSet<string>();
      m_ArchivedErrors = new List<DiagnosisErrorLogItem>();
    }

    /// <summary>
    /// Get list of actively set error log items.
    /// </summary>
    /// <returns>List of error log items.</returns>
    public IEnumerable<DiagnosisErrorLogItem> GetActiveErrorLogItems()
    {
      lock (m_ActiveErrors)
      {
        // A copy is returned so callers can enumerate without holding the lock while errors are
        // added or removed.
        return m_ActiveErrors.ToArray();
      }
    }

    /// <summary>
    /// Returns true, if there are any <see cref="DiagnosisErrorLogItem" /> in <see cref="m_ActiveErrors" />.
    /// </summary>
    /// <returns></returns>
    public bool HasActiveErrors()
    {
      lock (m_ArchivedErrors)
      {
        return m_ActiveErrors.Count > 0;
      }
    }

    /// <summary>
    /// Gets the error types of all active errors.
    /// </summary>
    /// <returns>Error types.</returns>
    public DiagnosisErrorTypes GetActiveErrorTypes()
    {
      // The type flags are guarded by the instance lock, which is always taken last, after the
      // list locks.
      lock (this)
      {
        return m_ActiveDiagnosisErrorTypes;
      }
    }

    internal bool HasActiveErrors(DiagnosisObjectType objectType, string objectName, EndPointPropertyIdType propertyIdType)
    {
      lock (m_ActiveErrors)
      {
        int propertyId = (int)propertyIdType;
        // Null and empty object names count as the same name.
        return m_ActiveErrors.Any(a => a.ObjectType == objectType && IsStringMatching(a.ObjectName, objectName) && a.ErrorPropertyId == propertyId);
      }
    }

    /// <summary>
    /// Gets an error log item list containing all archived <see cref="DiagnosisErrorLogItem" />.
    /// </summary>
    /// <param name="idsLargerThan">Optional parameter containing information about the last retrieved
    /// <see cref="DiagnosisErrorLogItem" />.</param>
    /// <returns></returns>
    public IEnumerable<DiagnosisErrorLogItem> GetArchivedErrorLogItems(long? idsLargerThan = null)
    {
      // Ids only grow, so a caller can pass the highest Id it has seen and receive only newer
      // items. Pruning drops the oldest first.
      lock (m_ArchivedErrors)
      {
        // Return archived errors that are newer than the last returned error (in order to store processing power).
        return m_ArchivedErrors.Where(a => !idsLargerThan.HasValue || a.Id > idsLargerThan.Value).ToArray();
      }
    }

    /// <summary>
    /// Sets one active error log item.
    /// </summary>
    /// <param name="objectType">The object that throws the error.</param>
    /// <param name="objectName">The object name.</param>
    /// <param name="errorPropertyId">The diagnosis object property ID that indicates the type of the error
    /// (<see cref="OverallDataPointRecordingPropertyIdType" />, <see cref="EndPointPropertyIdType" /> or
    /// <see cref="OperatorDeviceAppManagerRequestPropertyIdType" /> value). See interface
    /// <see cref="IApplicationServerDiagnosisAccess" />.</param>
    /// <param name="detailedErrorText">The detailed text of the error as displayed in the BrideVik Diagnosis
    /// Viewer.</param>
    public void RegisterActiveError(DiagnosisObjectType objectType, string objectName, int errorPropertyId, string detailedErrorText)
    {
      // The key covers type, name, property ID and text, so the same error with a different text
      // counts as a new active error.
      string internalId = $"{objectType}_{objectName ?? "_"}_{errorPropertyId.ToString(CultureInfo.InvariantCulture)}_{detailedErrorText ?? "_"}";

      // Lock order is m_ActiveErrors, then m_ActiveErrorIds, then this. ConfirmActiveErrors adds
      // m_ArchivedErrors before this, in the same sequence.
      lock (m_ActiveErrors)
      lock (m_ActiveErrorIds)
      {
        // An identical error that is already active is ignored: no new Id and no new timestamp.
        if (m_ActiveErrorIds.Contains(internalId))
        {
          return;
        }

        // Incremented under the lock, so every registered error gets a distinct, increasing Id.
        m_NextId++;
        DiagnosisErrorLogItem item = new DiagnosisErrorLogItem(m_NextId, objectType, objectName, errorPropertyId, DateTime.Now, detailedErrorText, internalId);

        m_ActiveErrors.Add(item);
        m_ActiveErrorIds.Add(internalId);

        var errorType = DiagnosisUtilities.GetActiveErrorType(objectType, errorPropertyId);

        lock (this)
        {
          // Flags accumulate with OR, and a type stays set until ConfirmActiveErrors clears it.
          m_ActiveDiagnosisErrorTypes |= errorType;
        }
      }
    }

    /// <summary>
    /// Confirms all active errors and archives them. Confirmed errors cannot be returned by <see cref="GetActiveErrorLogItems" />
    /// anymore.
    /// </summary>
    /// <param name="errors">The error types of the errors to confirm. If null, all active
    /// errors will be confirmed.</param>
    public void ConfirmActiveErrors(DiagnosisErrorTypes[] errors = null)
    {
      // Items are collected inside the locks but re-registered only after archiving. Until then
      // their keys are still in m_ActiveErrorIds, and RegisterActiveError would skip them.
      List<DiagnosisErrorLogItem> reregisterErrors = new List<DiagnosisErrorLogItem>();

      lock (m_ActiveErrors)
      lock (m_ActiveErrorIds)
      lock (m_ArchivedErrors)
      {
        // One timestamp is shared by every error confirmed in this call.
        DateTime confirmTime = DateTime.Now;

        // Confirm all
        foreach (DiagnosisErrorLogItem item in m_ActiveErrors)
        {
          if (errors != null)
          {
            DiagnosisErrorTypes itemErrorType = GetErrorType(item);
            if (!errors.Contains(itemErrorType))
            {
              // Skip this error as it was not requested to be confirmed
              continue;
            }
          }

          item.SetConfirmedOn(confirmTime);
          
          // Reregister active errors that are shorter than 2000 ms active in order to keep stuttering to a bare minimum.
          if (DateTime.Now - item.OccurredOn < TimeSpan.FromMilliseconds(2000))
          {
            // Example: an error that occurred 1500 ms before confirmation is archived and then
            // immediately raised again as a new active item with a new Id and OccurredOn.
            reregisterErrors.Add(item);
          }
        }

        // Archive confirmed errors
        if (errors == null)
        {
          // Move all active errors to archived errors
          m_ArchivedErrors.AddRange(m_ActiveErrors);
          m_ActiveErrors.Clear();
          // The key set is cleared together with the list so the same errors can be registered
          // again.
          m_ActiveErrorIds.Clear();
        }
        else
        {
          // Move the requested errors to archived errors
          DiagnosisErrorLogItem[] copyActiveErrors = m_ActiveErrors.ToArray();
          // Iterates over a copy because Remove changes m_ActiveErrors.
          foreach (DiagnosisErrorLogItem item in copyActiveErrors)
          {
            DiagnosisErrorTypes itemErrorType = GetErrorType(item);
            if (errors.Contains(itemErrorType))
            {
              m_ArchivedErrors.Add(item);
              m_ActiveErrors.Remove(item);
              m_ActiveErrorIds.Remove(item.InternalId);
            }
          }
        }

        // Keep only MaxArchiveErrorsCount archived errors in list in order to store memory space
        if (m_ArchivedErrors.Count > MaxArchiveErrorsCount)
        {
          // Keeps the newest 500 entries. Example: with 520 archived, the first 20 are skipped.
          m_ArchivedErrors = m_ArchivedErrors.Skip(Math.Max(0, m_ArchivedErrors.Count() - MaxArchiveErrorsCount)).ToList();
        }

        lock (this)
        {
          if (errors == null)
          {
            // Confirming everything leaves no active errors, so all flags reset.
            m_ActiveDiagnosisErrorTypes = DiagnosisErrorTypes.None;
          }
          else
          {
            foreach (DiagnosisErrorTypes error in errors)
            {
              // Clears each requested flag with AND NOT; flags of types not requested stay set.
              m_ActiveDiagnosisErrorTypes &= ~error;
            }
          }
        }
      }

      foreach (DiagnosisErrorLogItem reregisterItem in reregisterErrors)
      {
        // This takes the locks again, re-adds the item under a new Id and sets its type flag back.
        RegisterActiveError(reregisterItem.ObjectType, reregisterItem.ObjectName, reregisterItem.ErrorPropertyId, reregisterItem.DetailedErrorText);
      }
    }

    private static DiagnosisErrorTypes GetErrorType(DiagnosisErrorLogItem logItem)
    {
      switch (logItem.ObjectType)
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
          return DiagnosisErrorTypes.Script;

        case DiagnosisObjectType.DataPointRecording:
          return DiagnosisErrorTypes.DataPointRecording;

        case DiagnosisObjectType.RecipeManagement:
          return DiagnosisErrorTypes.RecipeManagement;

        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Null and empty are treated as equal; otherwise the comparison is ordinal.
    /// </summary>
    private static bool IsStringMatching(string string1, string string2)
    {
      if (string.IsNullOrEmpty(string1) && string.IsNullOrEmpty(string2))
      {
        return true;
      }

      return string1 == string2;
    }

    // Archived error list sizes beyond this value will be reduced and consist only of this number of entries.
    public const int MaxArchiveErrorsCount = 500;

    private readonly List<DiagnosisErrorLogItem> m_ActiveErrors;
    private readonly HashSet<string> m_ActiveErrorIds;
    private List<DiagnosisErrorLogItem> m_ArchivedErrors;
    private long m_NextId;

    private DiagnosisErrorTypes m_ActiveDiagnosisErrorTypes;
  }
}
