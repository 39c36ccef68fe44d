/*
 * Encodes a multilingual trace message as one delimited string and turns that string back into
 * localized text. The first field is a text id and later fields are MultilingualParameter
 * persistence strings; DelimitStringsUtilities joins them with '|' and escapes with '&'. On
 * reading, each id is looked up through ITextService with a caller-supplied prefix, and the
 * resolved parameters are then formatted into the resolved text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrideVik
{
    public static class MultilingualAppTraceMessage
    {
        private const char m_ParameterSeparator = '|';
        private const char m_EscapeChar         = '&';

        public static string ToPersistenceString(string textId, IEnumerable<MultilingualParameter> parameters = null)
        {
            if (textId == null)
            {
                throw new ArgumentNullException(nameof(textId));
            }

            // The text id goes first so the reader can treat the first field as the format string;
            // e.g. id Saved with parameter I:Foo gives the fields Saved and I:Foo.
            var result = new List<string> {textId};
            if (parameters != null)
            {
                result.AddRange(parameters.Select(a => a.ToPersistenceString()));
            }

            return DelimitStringsUtilities.Join(result.ToArray(), m_ParameterSeparator, m_EscapeChar);
        }

        public static string FromPersistenceString(string persistenceString, ITextService textService, string textIdPrefix)
        {
            if (textService == null)
            {
                throw new ArgumentNullException(nameof(textService));
            }

            if (string.IsNullOrEmpty(persistenceString))
            {
                // Null or empty input gives null, not empty text.
                return null;
            }

            var parameters =
                DelimitStringsUtilities.Split(persistenceString, m_ParameterSeparator, m_EscapeChar).ToArray();
            if (parameters == null)
            {
                return null;
            }

            string formatString           = null;
            List<string>           parameterStrings = null;
            foreach (string parameter in parameters)
            {
                // Only the first field is looked up as prefix plus id. Each later field is decoded
                // as a parameter, so field order must match placeholder order.
                if (formatString == null)
                {
                    // First -> the format string without parameters
                    formatString = textService.GetText(textIdPrefix + parameter).Text;
                }
                else
                {
                    // -> may be parameters
                    if (parameterStrings == null)
                    {
                        parameterStrings = new List<string>();
                    }

                    string parameterString = MultilingualParameter.FromPersistenceString(parameter, textService, textIdPrefix);
                    parameterStrings.Add(parameterString);
                }
            }

            // With no parameter fields, the looked-up text is returned without going through
            // formatting.
            if (parameterStrings == null)
            {
                // No parameters -> just the message
                return formatString;
            }

            return TextService.GetFormattedString(formatString, parameterStrings.Cast<object>().ToArray());
        }
    }
}
