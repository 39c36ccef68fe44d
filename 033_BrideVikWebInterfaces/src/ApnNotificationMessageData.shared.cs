/*
 * Packs a notification's target (an application runtime GUID and an optional view id), its level
 * and its message id into one delimited string, and reads it back. ToStringEscaped builds two
 * parts through CommonNotificationUtililities, a launch string and a parameter string, then joins
 * them with DelimitStringsUtilities using the ';' and '|' constants. FromStringEscaped splits with
 * the same constants and parses each part with the matching Get method. Both methods must keep the
 * same part order and constants, or strings written by one will not parse in the other.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using BrideVik.Web.Interfaces;

namespace BrideVik.Web.Interfaces
{
    public class ApnNotificationMessageData
    {
        private const char m_PartsSeparator = ';';
        private const char m_EscapeChar = '|';

        public string TargetApplicationRuntimeGuid { get; }
        public string TargetViewId { get; }
        public NotificationLevelType LevelType { get; }
        public long MessageId { get; }

        public ApnNotificationMessageData(string targetApplicationRuntimeGuid, string targetViewId, NotificationLevelType levelType, long messageId)
        {
            TargetApplicationRuntimeGuid = targetApplicationRuntimeGuid;
            TargetViewId = targetViewId;
            LevelType = levelType;
            MessageId = messageId;
        }

        public string ToStringEscaped()
        {
            var parts = new List<string>()
            {
                CommonNotificationUtililities.BuildLaunchString(TargetApplicationRuntimeGuid, TargetViewId),
                CommonNotificationUtililities.BuildNotificationParameters(LevelType, MessageId)
            };

            return DelimitStringsUtilities.Join(parts.ToArray(), m_PartsSeparator, m_EscapeChar);
        }

        /// <summary>
        /// Missing trailing parts fall back to defaults instead of throwing. With only one part,
        /// the level stays Instant and the message id stays 0. With no parts, the GUID and view id
        /// also stay null.
        /// </summary>
        public static ApnNotificationMessageData FromStringEscaped(string escapedMessageData)
        {
            var parts = DelimitStringsUtilities.Split(escapedMessageData, m_PartsSeparator, m_EscapeChar);

            string applicationRuntimeGuid = null;
            string viewId = null;
            if (parts.Length >= 1)
            {
                CommonNotificationUtililities.GetLaunchParts(parts[0], out applicationRuntimeGuid, out viewId);
            }

            long messageId = 0;
            var levelType = NotificationLevelType.Instant;
            if (parts.Length >= 2)
            {
                CommonNotificationUtililities.GetNotificationParameterParts(parts[1], out levelType, out messageId);
            }

            return new ApnNotificationMessageData(applicationRuntimeGuid, viewId, levelType, messageId);
        }

        /// <summary>
        /// Round-trips a sample with null ids and message id 4; calls to it are compiled only when
        /// DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Test()
        {
            var d1 = new ApnNotificationMessageData(null, null, NotificationLevelType.Instant, 4);
            var s = d1.ToStringEscaped();

            var d2 = FromStringEscaped(s);
        }
    }
}
