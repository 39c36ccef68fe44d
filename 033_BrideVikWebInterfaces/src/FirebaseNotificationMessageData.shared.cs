/*
 * Carries a notification's header and message text along with the same target and level fields
 * that CommonNotificationUtililities encodes. It serializes them to one delimited string of four
 * parts in the order header, message, launch string, parameters. ToStringEscaped builds the last
 * two parts through CommonNotificationUtililities and joins all four with DelimitStringsUtilities.
 * FromStringEscaped reverses this with the same ';' and '|' constants, so both methods must agree
 * on the order.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using BrideVik.Web.Interfaces;

namespace BrideVik.Web.Interfaces
{
    public class FirebaseNotificationMessageData
    {
        private const char m_PartsSeparator = ';';
        private const char m_EscapeChar = '|';

        public string HeaderText { get; }
        public string MessageText { get; }
        public string TargetApplicationRuntimeGuid { get; }
        public string TargetViewId { get; }
        public NotificationLevelType LevelType { get; }
        public long MessageId { get; }

        public FirebaseNotificationMessageData(string headerText, string messageText, string targetApplicationRuntimeGuid, string targetViewId, NotificationLevelType levelType, long messageId)
        {
            HeaderText = headerText;
            MessageText = messageText;
            TargetApplicationRuntimeGuid = targetApplicationRuntimeGuid;
            TargetViewId = targetViewId;
            LevelType = levelType;
            MessageId = messageId;
        }

        public string ToStringEscaped()
        {
            var parts = new List<string>()
            {
                HeaderText,
                MessageText,
                CommonNotificationUtililities.BuildLaunchString(TargetApplicationRuntimeGuid, TargetViewId),
                CommonNotificationUtililities.BuildNotificationParameters(LevelType, MessageId)
            };

            return DelimitStringsUtilities.Join(parts.ToArray(), m_PartsSeparator, m_EscapeChar);
        }

        /// <summary>
        /// The first two parts are required: input that splits into fewer than two parts throws
        /// IndexOutOfRangeException. A missing third or fourth part leaves null ids, level Instant
        /// and message id 0.
        /// </summary>
        public static FirebaseNotificationMessageData FromStringEscaped(string escapedMessageData)
        {
            var parts = DelimitStringsUtilities.Split(escapedMessageData, m_PartsSeparator, m_EscapeChar);
            var headerText = parts[0];
            var messageText = parts[1];

            string applicationRuntimeGuid = null;
            string viewId = null;
            if (parts.Length >= 3)
            {
                CommonNotificationUtililities.GetLaunchParts(parts[2], out applicationRuntimeGuid, out viewId);
            }

            long messageId = 0;
            var levelType = NotificationLevelType.Instant;
            if (parts.Length >= 4)
            {
                CommonNotificationUtililities.GetNotificationParameterParts(parts[3], out levelType, out messageId);
            }

            return new FirebaseNotificationMessageData(headerText, messageText, applicationRuntimeGuid, viewId, levelType, messageId);
        }

        /// <summary>
        /// The sample header, message and view id contain ';' and '|' characters, so the round trip
        /// passes through the escaping; calls compile only when DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Test()
        {
            var d1 = new FirebaseNotificationMessageData(";|;||S7-Test21;|;|;", "|;|;Eingang 7;;|", "00b319a0-deab-44c2-9f81-9210867ba184", "||;|Ansicht_1;||", NotificationLevelType.Instant, 4);
            var s = d1.ToStringEscaped();

            var d2 = FromStringEscaped(s);
        }
    }
}
