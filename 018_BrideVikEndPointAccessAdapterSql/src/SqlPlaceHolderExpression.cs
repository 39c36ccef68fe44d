/*
 * Fills numbered slots in a SQL text. The constructor scans the text once for `{name}` slots and
 * records each slot's start and end positions. A failed scan or an empty text leaves `IsValid`
 * false with no slots. `GetReplacedSqlString` then rebuilds the text by copying the literal
 * stretches between slots and putting one value in place of each slot, in slot order. Doubled
 * braces (`{{`, `}}`) stand for literal braces and can be collapsed to single ones while copying.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BrideVik.EndPointAccessAdapter.Sql
{
    /// <summary>
    /// One slot found in the source text. The name includes both braces, and both indexes are
    /// inclusive positions of `{` and `}`.
    /// </summary>
    public class PlaceHolderInfo
    {
        public string PlaceHolderName { get; private set; }

        public int FromIndex { get; private set; }

        public int ToIndex { get; private set; }

        public PlaceHolderInfo(string placeHolderName, int fromIndex, int toIndex)
        {
            PlaceHolderName = placeHolderName;
            FromIndex = fromIndex;
            ToIndex = toIndex;
        }
    }

    public class SqlPlaceHolderExpression
    {
        private readonly string _sqlWithPlaceHolders;
        private readonly List<PlaceHolderInfo> _placeHolderInfos;

        /// <summary>
        /// False when the text is null or empty, or when parsing threw. In the empty case
        /// `ErrorText` stays null.
        /// </summary>
        public bool IsValid { get; private set; }

        public string ErrorText { get; private set; }

        /// <summary>
        /// Lists one entry per occurrence in text order, so a name used twice appears twice and
        /// needs two values.
        /// </summary>
        public IEnumerable<string> PlaceHolderNames { get { return _placeHolderInfos.Select(a => a.PlaceHolderName).ToArray(); } }

        public SqlPlaceHolderExpression(string sqlWithPlaceHolders)
        {
            _sqlWithPlaceHolders = sqlWithPlaceHolders;

            if (string.IsNullOrEmpty(_sqlWithPlaceHolders))
            {
                IsValid = false;
                _placeHolderInfos = new List<PlaceHolderInfo>();
                return;
            }
            try
            {
                _placeHolderInfos = ExtractPlaceHolderNames(sqlWithPlaceHolders);
                IsValid = true;
            }
            catch (Exception ex)
            {
                ErrorText = ex.Message;
                IsValid = false;
                _placeHolderInfos = new List<PlaceHolderInfo>();
            }
        }

        public string GetReplacedSqlString(IEnumerable<string> placeHolderValues, bool unescape = true)
        {
            if (!IsValid)
            {
                throw new NotSupportedException("m_PersistenceString is not valid");
            }

            // A null or empty value list is accepted only when the text has no slots, in which
            // case the whole text is returned after optional unescaping.
            if (placeHolderValues == null || placeHolderValues.Count() == 0)
            {
                if (_placeHolderInfos.Count == 0) { return unescape ? Unescape(_sqlWithPlaceHolders) : _sqlWithPlaceHolders; }
                throw new NotSupportedException("Number of placeHolder values does not match to place holders");
            }
            if (placeHolderValues.Count() != _placeHolderInfos.Count)
            {
                throw new NotSupportedException("Number of placeHolder values does not match to place holders");
            }
            var fromIndex = 0;
            var builder = new StringBuilder();
            var placeHolderValuesArray = placeHolderValues.ToArray();
            //Iterate though all place holders... each value is inserted afterwards
            for (int i = 0; i < _placeHolderInfos.Count; i++)
            {
                var placeHolderInfo = _placeHolderInfos[i];
                var valueString = placeHolderValuesArray[i];
                // A null value becomes an empty string. Values are inserted verbatim and are never
                // unescaped.
                if (valueString == null) { valueString = ""; }
                // `index` is the last literal character before this slot. For "a{X}b" with value
                // "1", FromIndex is 1, so "a" (0..0) is copied, then "1" is appended, then
                // `fromIndex` becomes 4.
                var index = placeHolderInfo.FromIndex - 1;
                // Skipped when two slots are adjacent or a slot starts the text, because there is
                // no literal stretch to copy.
                if (index >= fromIndex)
                {
                    var text = _sqlWithPlaceHolders.Substring(fromIndex, index - fromIndex + 1);
                    if (unescape) { text = Unescape(text); }
                    builder.Append(text);
                }
                builder.Append(valueString);
                fromIndex = placeHolderInfo.ToIndex + 1;
            }
            //Append everything from last value until end
            var toIndex = _sqlWithPlaceHolders.Length - 1;
            // Continuing the example, `toIndex` is 4 and `fromIndex` is 4, so "b" is copied and
            // the result is "a1b".
            if (toIndex >= fromIndex)
            {
                var text = _sqlWithPlaceHolders.Substring(fromIndex, toIndex - fromIndex + 1);
                if (unescape) { text = Unescape(text); }
                builder.Append(text);
            }
            return builder.ToString();
        }

        private string Unescape(string escapedString)
        {
            // Collapses `{{` first and then `}}`. For example, "{{x}}" becomes "{x}}" and then
            // "{x}".
            return Unescape(Unescape(escapedString,'{'),'}');
        }

        /// <summary>
        /// Throws `NotSupportedException` on a nested or unclosed `{`, a stray `}`, or an empty
        /// `{}`. The constructor turns these into `ErrorText`.
        /// </summary>
        private static List<PlaceHolderInfo> ExtractPlaceHolderNames(string sqlWithPlaceHoldersExpression)
        {
            var result = new List<PlaceHolderInfo>();
            var placeHolderText = new StringBuilder();
            int? fromIndex = null;
            for (int i = 0; i < sqlWithPlaceHoldersExpression.Length; i++)
            {
                var current = sqlWithPlaceHoldersExpression[i];
                var appendChar = true;
                if (current == '{')
                {
                    if (!IsEscaped(sqlWithPlaceHoldersExpression, i))
                    {
                        if (fromIndex != null) { throw new NotSupportedException("Missing end index"); }
                        appendChar = false;
                        //Start place holder
                        fromIndex = i;
                        placeHolderText = new StringBuilder();
                    }
                    else
                    {
                        // Skips the second character of an escaped pair, so "{{{" reads as one
                        // literal pair followed by an opening brace.
                        i++;
                    }
                }
                if (current == '}')
                {
                    if (!IsEscaped(sqlWithPlaceHoldersExpression, i))
                    {
                        if (fromIndex == null) { throw new NotSupportedException("Missing start index"); }
                        // `placeHolderText` only gathers characters inside the current slot, so an
                        // empty builder means `{}`.
                        if (string.IsNullOrEmpty(placeHolderText.ToString()))
                        {
                            throw new NotSupportedException("Name missing within brackets");
                        }
                        appendChar = false;
                        //End place holder
                        var placeHolderInfo = new PlaceHolderInfo(
                            sqlWithPlaceHoldersExpression.Substring((int)fromIndex, i - (int)fromIndex + 1),
                            (int)fromIndex,
                            i);
                        result.Add(placeHolderInfo);

                        fromIndex = null;
                        // Setting the builder to null stops collection of literal text outside
                        // slots (see the guard below).
                        placeHolderText = null;
                    }
                    else
                    {
                        i++;
                    }
                }
                // An escaped brace inside a slot is appended once to the collected name text.
                if ((appendChar) && (placeHolderText != null))
                {
                    placeHolderText.Append(current);
                }
            }
            // Reaching the end with an opening brace still pending means the last slot was never
            // closed.
            if (fromIndex != null) { throw new NotSupportedException("Missing end index"); }
            return result;
        }

        /// <summary>
        /// A brace counts as escaped when the next character is the same brace. The last character
        /// of the text is never escaped.
        /// </summary>
        private static bool IsEscaped(string persistenceString, int i)
        {
            if (i == persistenceString.Length - 1) { return false; }
            if (persistenceString[i] == persistenceString[i + 1]) { return true; }
            return false;
        }

        /// <summary>
        /// Copies the text, turning each doubled `escapeCharacter` into one. A single unpaired
        /// occurrence makes the whole result null, and an empty input also yields null.
        /// </summary>
        public static string Unescape(string text, char escapeCharacter)
        {
            var characters = text.ToCharArray();
            string unescaped = null;
            for (int i = 0; i < characters.Length; i++)
            {
                if (characters[i] == escapeCharacter)
                {
                    if (characters[i + 1] == escapeCharacter)
                    {
                        unescaped += characters[i];
                        i++;
                    }
                    else { return null; }
                }
                else
                {
                    unescaped += characters[i];
                }
            }
            return unescaped;
        }
    }
}
