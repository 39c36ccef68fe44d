/*
 * Caches ArchivedMessageFilter objects keyed by the four request parameters and answers class and
 * group lookups from a message data snapshot taken at construction. GetMessageFilter builds a key,
 * returns a cached filter or creates one with the next id, and after each creation prunes
 * date-bounded filters unused for over a minute. The cache passes itself to each filter as
 * IMessageInfoAccess, so a filter resolves a message's class and group through GetMessageInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
  internal sealed class ArchivedMessageFilterCache : IMessageInfoAccess
  {
    #region Constants and fields

    private readonly Dictionary<string, ArchivedMessageFilter> m_FilterCache = new Dictionary<string, ArchivedMessageFilter>();
    private int m_NextFilterId;
    private readonly Dictionary<long, MessageData> m_MessageDatas;

    #endregion

    #region Constructors and destructors

    public ArchivedMessageFilterCache(
      MessagesData messagesData)
    {
      this.m_MessageDatas = new Dictionary<long, MessageData>();

      if (messagesData != null)
      {
        foreach (var messageData in messagesData.Messages)
        {
          // Dictionary.Add throws on a second entry with the same MessageId, so the snapshot must
          // hold unique ids.
          this.m_MessageDatas.Add(messageData.MessageId, messageData);
        }
      }
    }

    #endregion

    #region Methods

    public ArchivedMessageFilter GetMessageFilter(
      IEnumerable<NamedValueParameter> parameters)
    {
      var classFilterString = parameters?.GetParameterOrNull("ClassFilter")?.Value;
      var groupFilterString = parameters?.GetParameterOrNull("GroupFilter")?.Value;
      var fromString = parameters?.GetParameterOrNull("From")?.Value;
      var toString = parameters?.GetParameterOrNull("To")?.Value;

      // Example: ClassFilter "1,2" with no other parameters gives "1,2|||". A missing parameter
      // and an empty value both yield an empty segment, so they share one filter.
      var key = $"{classFilterString}|{groupFilterString}|{fromString}|{toString}";
      lock (this.m_FilterCache)
      {
        if (!this.m_FilterCache.TryGetValue(key, out var filter))
        {
          filter = new ArchivedMessageFilter(this, classFilterString, groupFilterString, fromString, toString, this.m_NextFilterId);
          // The counter only grows and is not reused when entries are removed, so each created
          // filter gets a new id.
          this.m_NextFilterId++;

          this.m_FilterCache.Add(key, filter);
          // Pruning runs only when a filter is added. The nested lock is reentrant on the same
          // thread.
          CleanUpTimeSpecificFilters();
        }

        return filter;
      }
    }

    /// <summary>
    /// Filters which are time sensitive must be cleaned up time by time.
    /// </summary>
    private void CleanUpTimeSpecificFilters()
    {
      lock (this.m_FilterCache)
      {
        // A snapshot is iterated because removing from a dictionary while enumerating it would
        // throw.
        foreach (var item in this.m_FilterCache.ToArray())
        {
          if (item.Value.DateTimeFilter != null)
          {
            // Only filters with a date range are removed, once IdLastAccessedOn from the base
            // filter is more than one minute old; other filters stay for the cache's lifetime.
            if ((DateTime.UtcNow - item.Value.IdLastAccessedOn).TotalMinutes > 1)
            {
              this.m_FilterCache.Remove(item.Key);
            }
          }
        }
      }
    }

    public void GetMessageInfo(long messageId, out long? messageClassId, out long? messageGroupId)
    {
      // A message id not in the snapshot yields null class and null group.
      messageClassId = null;
      messageGroupId = null;
      if (this.m_MessageDatas.TryGetValue(messageId, out var messageData))
      {
        messageClassId = messageData.MessageClassId;
        messageGroupId = messageData.MessageGroupId;
      }
    }

    #endregion
  }
}
