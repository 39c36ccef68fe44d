/*
 * Decides whether a message passes a filter of allowed class and group IDs. It can also encode
 * such a filter as comma-separated data point parameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    /// <summary>
    /// Utilities for message filtering.
    /// </summary>
    public static class MessageFilterUtilities
    {
        /// <summary>
        /// <para>Checks <paramref name="messageFilter"/> and <paramref name="messageClassId"/> and <paramref name="messageGroupId"/>.</para>
        /// </summary>
        public static bool IsMatching(MessageFilterDescription messageFilter, long? messageClassId, long? messageGroupId)
        {
            // A message matches only when both its class and its group pass.
            return IsClassMatching(messageClassId, messageFilter?.FilteredMessageClassIds) && IsGroupMatching(messageGroupId, messageFilter.FilteredMessageGroupIds);
        }

        /// <summary>
        /// <para>Checks <paramref name="messageClassId"/> and <paramref name="allowedClassIds"/> concerning a valid match.</para>
        /// </summary>
        public static bool IsClassMatching(long? messageClassId, IEnumerable<long> allowedClassIds)
        {
            // The class test is strict: a message without a class, or a filter that lists no
            // classes, never matches. For example, allowed classes {1, 2} accept class 2 and
            // reject class 3.
            if (messageClassId == null)
                return false;

            if (!SharedUtilities.AnyAllowNull(allowedClassIds))
                return false;

            return allowedClassIds.Contains(messageClassId.Value);
        }

        /// <summary>
        /// <para>Checks <paramref name="messageGroupId"/> and <paramref name="allowedGroupIds"/> concerning a valid match.</para>
        /// </summary>
        public static bool IsGroupMatching(long? messageGroupId, IEnumerable<long> allowedGroupIds)
        {
            // The group test lets messages without a group pass every time. A message that has a
            // group needs that group among the allowed IDs, so an empty group list rejects every
            // grouped message.
            if (messageGroupId == null)
                return true;

            if (!SharedUtilities.AnyAllowNull(allowedGroupIds))
                return false;

            return allowedGroupIds.Contains(messageGroupId.Value);
        }

        public static IEnumerable<DataPointParameter> CreateActualMessagesDataPointParameters(MessageFilterDescription messageFilter)
        {
            var result = new List<DataPointParameter>();

            // Each non-empty ID list becomes one parameter joined with invariant formatting, so
            // classes {1, 2} give ClassFilter = "1,2". Null or empty lists add nothing, and a null
            // filter yields an empty list.
            if (messageFilter?.FilteredMessageClassIds != null && SharedUtilities.AnyAllowNull(messageFilter.FilteredMessageClassIds))
                result.Add(new DataPointParameter { Name = "ClassFilter", Value = string.Join(",", messageFilter.FilteredMessageClassIds.Select(a => a.ToString(CultureInfo.InvariantCulture))) });

            if (messageFilter?.FilteredMessageGroupIds != null && SharedUtilities.AnyAllowNull(messageFilter.FilteredMessageGroupIds))
                result.Add(new DataPointParameter { Name = "GroupFilter", Value = string.Join(",", messageFilter.FilteredMessageGroupIds.Select(a => a.ToString(CultureInfo.InvariantCulture))) });

            return result;
        }
    }
}
