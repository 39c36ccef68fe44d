using System;
using System.Globalization;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
  /// <summary>
  /// Adds an optional time range to the class and group filters. Class and group ids are resolved
  /// through the message info lookup.
  /// </summary>
  internal class ArchivedMessageFilter : ActualMessageFilter
  {
    #region Constants and fields

    private readonly IMessageInfoAccess m_MessageInfoAccess;

    #endregion

    #region Properties

    public DateTimeFilter DateTimeFilter { get; }

    public bool HasFilters { get; }

    #endregion

    #region Constructors and destructors

    internal ArchivedMessageFilter(
      [NotNull] IMessageInfoAccess messageInfoAccess,
      string classIdsFilter,
      string groupIdsFilter,
      string fromUtc,
      string toUtc,
      int filterId)
      :
      base(classIdsFilter, groupIdsFilter, filterId)
    {
      this.m_MessageInfoAccess = messageInfoAccess ?? throw new ArgumentNullException(nameof(messageInfoAccess));

      // The time range is applied only when both ends are given. With one end missing, time is not
      // filtered at all.
      if (!string.IsNullOrEmpty(fromUtc) && !string.IsNullOrEmpty(toUtc))
      {
        this.DateTimeFilter = new DateTimeFilter(GetDateTimeUtc(fromUtc), GetDateTimeUtc(toUtc));
      }

      // Lets readers skip the per-file time check when nothing is filtered.
      this.HasFilters = this.ClassIds?.Count > 0 || this.GroupIds?.Count > 0 || this.DateTimeFilter != null;
    }

    #endregion

    #region Methods

    public bool IsMessageMatching([NotNull] Message message)
    {
      if (message == null) throw new ArgumentNullException(nameof(message));

      this.m_MessageInfoAccess.GetMessageInfo(message.MessageId, out var messageClassId, out var messageGroupId);

      return
        IsDateTimeFilterMatching(message) &&
        MessageFilterUtilities.IsClassMatching(messageClassId, this.ClassIds) &&
        MessageFilterUtilities.IsGroupMatching(messageGroupId, this.GroupIds);
    }

    private bool IsDateTimeFilterMatching(Message message)
    {
      if (this.DateTimeFilter == null) return true;

      // Both ends of the range are inclusive.
      return message.TimeStamp >= this.DateTimeFilter.FromUtc && message.TimeStamp <= this.DateTimeFilter.ToUtc;
    }

    /// <summary>
    /// An empty or unparseable string falls back to the current UTC time rather than failing the
    /// request. A value without a zone designator is taken as UTC; one with a designator is adjusted to UTC.
    /// </summary>
    private static DateTime GetDateTimeUtc(
      string dateTimeString)
    {
      if (string.IsNullOrEmpty(dateTimeString)) return DateTime.UtcNow;

      try
      {
        return DateTime.SpecifyKind(DateTime.Parse(dateTimeString, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal), DateTimeKind.Utc);
      }
      catch (Exception error)
      {
        AppTracer.WriteLine(error);
        //via rethrow we loose potentially important info during tracing MessageSystem critical errors!
        //only do a rethrow if, for example, a user has resolved the error.
        return DateTime.UtcNow;
      }
    }

    #endregion

    #region Methods

    public override string ToString()
    {
      return
        "ArchivedMessageFilter" +
        $": ClassIds={string.Join(",", this.ClassIds)}; GroupIds={string.Join(",", this.GroupIds)}, Id={this.Id}, DateTimeFilter={this.DateTimeFilter}";
    }

    #endregion
  }
}
