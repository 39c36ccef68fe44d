/*
 * Fills message text placeholders from raw string parameters. Each parameter is formatted by its
 * matching display format, and the results are passed to string.Format. Any failure is traced and
 * the unformatted text is returned instead. The row-data variant first pulls the serialized
 * parameters out of a database row by column index and deserializes them, then applies the same
 * formatting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BrideVik.App;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.Shared.Portable;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    /// <summary>
    /// Message utility methods.
    /// </summary>
    public static class MessageTextUtilities
    {
        /// <summary>
        /// <para>Gets the message text from <paramref name="unformattedText"/> and <paramref name="rawRowData"/>.</para>
        /// </summary>
        public static string GetFormattedMessageTextFromRawRowData(string unformattedText, string[] rawRowData, string[] messageParameterFormats, [NotNull] CultureInfo cultureInfo)
        {
            if (cultureInfo == null) throw new ArgumentNullException(nameof(cultureInfo));

            // Empty text, or no raw values at all, passes through unchanged.
            if (string.IsNullOrEmpty(unformattedText) || !SharedUtilities.AnyAllowNull(rawRowData))
                return unformattedText;

            if (!string.IsNullOrEmpty(unformattedText))
            {
                try
                {
                    object[] formattedParameters = GetFormattedParametersFromRawRowData(rawRowData, messageParameterFormats, cultureInfo);
                    if (!SharedUtilities.AnyAllowNull(formattedParameters))
                        return unformattedText;
                    // string.Format throws FormatException when a placeholder index exceeds the
                    // parameter count. The catch below handles it, so the unformatted text is
                    // returned.
                    unformattedText = string.Format(unformattedText, formattedParameters);
                    return unformattedText;
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                }
            }
            return unformattedText;
        }

        /// <summary>
        /// <para>Gets the message text from <paramref name="unformattedText"/> and <paramref name="rawMessageParameters"/>.</para>
        /// </summary>
        public static string GetFormattedMessageText(string unformattedText, string[] rawMessageParameters, string[] messageParameterFormats, [NotNull] CultureInfo cultureInfo)
        {
            if (cultureInfo == null) throw new ArgumentNullException(nameof(cultureInfo));

            if (string.IsNullOrEmpty(unformattedText) || !SharedUtilities.AnyAllowNull(rawMessageParameters))
                return unformattedText;

            if (!string.IsNullOrEmpty(unformattedText))
            {
                try
                {
                    object[] formattedParameters = GetFormattedParameters(rawMessageParameters, messageParameterFormats, cultureInfo);
                    // An empty parameter array, which is produced when the counts differ, leaves
                    // the text unformatted instead of failing on its placeholders.
                    if (!SharedUtilities.AnyAllowNull(formattedParameters))
                        return unformattedText;
                    unformattedText = string.Format(unformattedText, formattedParameters);
                    return unformattedText;
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                }
            }
            return unformattedText;
        }

        /// <summary>
        /// <para>Gets all parameter strings, that should apply to the <paramref name="messageParameterFormats"/> from <paramref name="rawRowData"/>.</para>
        /// </summary>
        static object[] GetFormattedParametersFromRawRowData(string[] rawRowData, string[] messageParameterFormats, CultureInfo cultureInfo)
        {
            if (messageParameterFormats == null)
                return null;

            // The serialized parameter list sits in the MessageTextParameters column. A missing
            // column or a null value makes this method return null.
            var serializedParameterString = GetValue(rawRowData, MessageTableSourceTableColumnIndexType.MessageTextParameters);
            return serializedParameterString != null ? GetFormattedParameters(MessageDataPointsUtilities.GetMessageTextParameters(serializedParameterString).ToArray(), messageParameterFormats, cultureInfo) : null;
        }

        /// <summary>
        /// <para>Strings together all parameters to fit the message text placeholders.</para>
        /// </summary>
        public static object[] GetFormattedParameters(string[] rawMessageParameters, string[] messageParameterFormats, CultureInfo cultureInfo)
        {
            // Formatting happens only when both arrays are non-empty and of equal length.
            // Otherwise the result is an empty array, so two raw values against three formats
            // yield no parameters at all.
            if (!SharedUtilities.AnyAllowNull(rawMessageParameters) || !SharedUtilities.AnyAllowNull(messageParameterFormats))
                return new object[0];

            var parameterStrings = new List<string>();
            if (rawMessageParameters.Length == messageParameterFormats.Length)
            {
                for (int i = 0; i < rawMessageParameters.Length; i++)
                {
                    string messageParameterFormat = messageParameterFormats[i];
                    string rawMessageParameter = rawMessageParameters[i];
                    // An empty raw value becomes null, which string.Format renders as an empty
                    // string. For example, raw ["a", ""] with formats ["", ""] fills "{0}-{1}" as
                    // "a-".
                    if (string.IsNullOrEmpty(rawMessageParameter))
                        parameterStrings.Add(null);
                    else if (!string.IsNullOrEmpty(messageParameterFormat))
                    {
                        try
                        {
                            var displayFormat = new DisplayFormat(messageParameterFormat);
                            // A non-empty format string is parsed into a DisplayFormat and applied
                            // with the given culture. An empty format keeps the raw string as it
                            // is.
                            parameterStrings.Add(Conversion.GetFormattedDisplayValue(rawMessageParameter, displayFormat, cultureInfo));
                        }
                        catch (Exception ex)
                        {
                            // e.g. FormatException
                            AppTracer.WriteLine(ex);
                            // One bad format discards every parameter, including those already
                            // formatted.
                            return null;
                        }
                    }
                    else
                        parameterStrings.Add(rawMessageParameter);
                }
            }

            return parameterStrings.Cast<object>().ToArray();
        }

        /// <summary>
        /// <para>Gets the string value, that is expected for the message table source table <paramref name="indexType"/> at <paramref name="rawRowData"/>.</para>
        /// <para>In case of any issue <c>Null</c> is returned.</para>
        /// </summary>
        /// <param name="rawRowData">String array, as delivered by SQLite.NET <c>TableQuery.ExecuteCustomQueryWithoutSpecialParameterReplacement</c>.</param>
        /// <param name="indexType">An index for the <see cref="ApplicationServerConstants.DATABASE_MESSAGE_TABLE_NAME"/>.</param>
        /// <returns>A string value or <c>Null</c>.</returns>
        public static string GetValue(string[] rawRowData, MessageTableSourceTableColumnIndexType indexType)
        {
            if (rawRowData == null)
                return null;
            int indexValue = (int)indexType;
            // The enum value is used directly as the column index. A row shorter than that index
            // yields null instead of throwing.
            return indexValue < rawRowData.Length ? rawRowData[indexValue] : null;
        }
    }
}
