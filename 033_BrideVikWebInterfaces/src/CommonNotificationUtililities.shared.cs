/*
 * Builds and parses the two inner strings that the notification message classes embed: a launch
 * string of runtime GUID and optional view id, and a parameter string of level name and message
 * id, both split on the '|' constant.
 */
using System;
using System.Globalization;
using BrideVik.Web.Interfaces;

namespace BrideVik.Web.Interfaces
{
    public static class CommonNotificationUtililities
    {
        private const char m_InnerParts = '|';

        public static string BuildNotificationParameters(NotificationLevelType levelType, long messageId)
        {
            return levelType.ToString() + m_InnerParts + messageId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Null or empty input leaves the outputs at Instant and 0. Otherwise the text must contain
        /// '|' and a known level name, or Enum.Parse or the parts[1] index throws. For example,
        /// "Instant|4" gives Instant and 4.
        /// </summary>
        public static void GetNotificationParameterParts(string parameters, out NotificationLevelType levelType, out long messageId)
        {
            levelType = NotificationLevelType.Instant;
            messageId = 0;

            if (!String.IsNullOrEmpty(parameters))
            {
                var parts = parameters.Split(m_InnerParts);

                levelType = (NotificationLevelType) Enum.Parse(typeof(NotificationLevelType), parts[0]);
                messageId = Int64.Parse(parts[1], NumberStyles.Any, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// For example, ("abc", "v1") gives "abc|v1" and ("abc", null) gives "abc". (null, "v1")
        /// gives "|v1", which GetLaunchParts reads back as an empty GUID rather than null.
        /// </summary>
        public static string BuildLaunchString(string applicationRuntimeGuid, string viewId)
        {
            if (!String.IsNullOrEmpty(viewId))
            {
                return applicationRuntimeGuid + m_InnerParts + viewId;
            }
            else
            {
                return applicationRuntimeGuid ?? "";
            }
        }

        /// <summary>
        /// Splits at the first '|' only, so "abc|v|1" yields GUID "abc" and view id "v|1"; null or
        /// empty input leaves both outputs null.
        /// </summary>
        public static void GetLaunchParts(string parameters, out string applicationRuntimeGuid, out string viewId)
        {
            applicationRuntimeGuid = null;
            viewId = null;

            if (!String.IsNullOrEmpty(parameters))
            {
                var innerPosition = parameters.IndexOf(m_InnerParts);
                if (innerPosition < 0)
                {
                    applicationRuntimeGuid = parameters;
                }
                else
                {
                    applicationRuntimeGuid = parameters.Substring(0, innerPosition);
                    viewId = parameters.Substring(innerPosition + 1, parameters.Length - innerPosition - 1);
                }
            }
        }
    }
}
