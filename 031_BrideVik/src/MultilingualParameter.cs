/*
 * Holds one message parameter and encodes it as a two-character tag plus value. "I:" marks
 * invariant text that is kept literally; "M:" marks a text id that is looked up through
 * ITextService.
 */
using System;
using System.Globalization;

namespace BrideVik
{
    public class MultilingualParameter
    {
        public MultilingualParameterType Type { get; private set; }
        public string Value { get; private set; }

        public MultilingualParameter(string value, MultilingualParameterType type)
        {
            Value = value;
            Type = type;
        }

        public string ToPersistenceString()
        {
            // Any type other than InvariantText is written with the M: tag.
            return Type == MultilingualParameterType.InvariantText ? "I:" + Value : "M:" + Value;
        }

        public static string FromPersistenceString(string persistenceString, ITextService textService, string textIdPrefix)
        {
            if (textService == null)
            {
                throw new ArgumentNullException(nameof(textService));
            }

            if (string.IsNullOrEmpty(persistenceString))
            {
                return null;
            }

            if (persistenceString.StartsWith("I", false, CultureInfo.InvariantCulture))
            {
                return persistenceString.Substring(2);
            }

            return textService.GetText(textIdPrefix + persistenceString.Substring(2)).Text;
        }
    }
}
