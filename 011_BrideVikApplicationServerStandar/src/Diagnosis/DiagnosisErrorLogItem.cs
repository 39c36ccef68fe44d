/*
 * Record of one diagnosis error, fixed at construction except for its confirmation time, which
 * only code in this assembly can set. The manager creates each item with an increasing Id and a
 * composite InternalId that it uses to detect duplicates, and stamps ConfirmedOn when the item is
 * confirmed.
 */
using System;

namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
  /// <summary>
  /// <see cref="IDiagnosisErrorLogItem" />
  /// </summary>
  public class DiagnosisErrorLogItem : IDiagnosisErrorLogItem
  {
    public long Id { get; }

    public DiagnosisObjectType ObjectType { get; }

    public string ObjectName { get; }

    public int ErrorPropertyId { get; }

    public DateTime OccurredOn { get; }

    /// <summary>
    /// Stays null until SetConfirmedOn is called.
    /// </summary>
    public DateTime? ConfirmedOn { get; private set; }

    public string DetailedErrorText { get; }

    public string InternalId { get; }

    internal DiagnosisErrorLogItem(long id, DiagnosisObjectType objectType, string objectName, int errorPropertyId,
                                   DateTime occurredOn, string detailedErrorText, string internalId)
    {
      Id = id;
      ObjectType = objectType;
      ObjectName = objectName;
      ErrorPropertyId = errorPropertyId;
      OccurredOn = occurredOn;
      DetailedErrorText = detailedErrorText;
      InternalId = internalId;
    }

    internal void SetConfirmedOn(DateTime confirmedOn)
    {
      ConfirmedOn = confirmedOn;
    }
  }
}
