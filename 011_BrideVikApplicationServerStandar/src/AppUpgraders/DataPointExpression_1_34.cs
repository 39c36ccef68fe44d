/*
 * Parses an expression string in which operands appear as bracketed names, such as "[A] and [B]",
 * and rebuilds it with each placeholder replaced by a supplied value. The constructor runs
 * ExtractOperandNames once and records each placeholder's name and inclusive bracket positions.
 * Any parse error is caught and turned into IsValid false with ErrorText set, so construction
 * itself does not throw. GetExpressionAsString then copies the literal text between those
 * positions and inserts the values in placeholder order. A doubled bracket ("[[" or "]]") is an
 * escape and is not read as a placeholder boundary.
 */
namespace BrideVik.ApplicationServer.Standard.AppUpgraders
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    internal class DataPointExpression_1_34
    {
        /// <summary>
        /// Kept unchanged; GetExpressionAsString copies its literal parts around the placeholders.
        /// </summary>
        private readonly string m_PersistenceString;
        /// <summary>
        /// One entry per placeholder in left-to-right order, duplicates included; empty when the
        /// string is invalid.
        /// </summary>
        private readonly List<OperandNameInfo> m_OperandNames;

        public DataPointExpression_1_34(string persistenceString)
        {
            this.m_PersistenceString = persistenceString;
            // A null or empty string is invalid and leaves ErrorText null.
            if (string.IsNullOrEmpty(this.m_PersistenceString))
            {
                this.IsValid = false;
                this.m_OperandNames = new List<OperandNameInfo>();
            }
            else
            {
                try
                {
                    this.m_OperandNames = ExtractOperandNames(persistenceString);
                    this.IsValid = true;
                }
                catch (Exception e)
                {
                    this.ErrorText = e.Message;
                    this.IsValid = false;
                    this.m_OperandNames = new List<OperandNameInfo>();
                }
            }
        }

        public bool IsValid { get; private set; }

        public string ErrorText { get; private set; }

        /// <summary>
        /// Returns a fresh array of the names without brackets, one per placeholder, so a name used
        /// twice appears twice.
        /// </summary>
        public IEnumerable<string> OperandNames => this.m_OperandNames.Select(a => a.DisplayName).ToArray();

        /// <summary>
        /// Values are matched to placeholders by their position in the sequence; OperandValue.Index
        /// is not read. Throws NotSupportedException when the expression is invalid, the counts
        /// differ, or a value is null.
        /// </summary>
        public string GetExpressionAsString(IEnumerable<OperandValue> values)
        {
            if (this.IsValid == false)
            {
                throw new NotSupportedException(nameof(this.m_PersistenceString) + " is not valid");
            }

            if (values == null || !values.Any())
            {
                // An expression without placeholders, given no values, comes back unchanged.
                if (this.m_OperandNames.Count == 0)
                {
                    return this.m_PersistenceString;
                }

                throw new NotSupportedException("Number of operand values does not match to place holders");
            }

            if (values.Count() != this.m_OperandNames.Count)
            {
                throw new NotSupportedException("Number of operand values does not match to place holders");
            }

            int currentPosition = 0;
            StringBuilder textBuilder = new StringBuilder();

            OperandValue[] valueList = values.ToArray();

            for (var i = 0; i < this.m_OperandNames.Count; i++)
            {
                OperandNameInfo operand = this.m_OperandNames[i];
                var value = valueList[i];
                if (value == null)
                {
                    throw new NotSupportedException("Operand value not found for " + operand.DisplayName);
                }

                // Example with "[A] and [B]" and values p1, p2: A spans 0..2, so from is -1 and no
                // prefix is copied; p1 is appended and the position moves to 3. B spans 8..10, so
                // " and " (3..7) is copied, then p2, giving "p1 and p2".
                var from = operand.FromIndex - 1;
                if (from >= currentPosition)
                {
                    textBuilder.Append(this.m_PersistenceString.Substring(currentPosition, from - currentPosition + 1));
                }

                string operandValueString = value.Value;
                textBuilder.Append(operandValueString);

                // Continue past the closing bracket; text outside placeholders, including doubled
                // escape brackets, is copied as it stands.
                currentPosition = operand.ToIndex + 1;
            }

            // append the remainder of the original persistenceString after the last bracket
            var lastRealChar = this.m_PersistenceString.Length - 1;
            // Nothing remains when the string ends with a placeholder.
            if (lastRealChar >= currentPosition)
            {
                textBuilder.Append(this.m_PersistenceString.Substring(currentPosition, lastRealChar - currentPosition + 1));
            }

            return textBuilder.ToString();
        }

        /// <summary>
        /// Scans once, character by character. An unescaped '[' starts a new name and records its
        /// position; an unescaped ']' closes it, throwing if no '[' is open or the name is empty.
        /// After a close the builder is null, so text between placeholders is not collected. A
        /// second '[' before a ']' discards the name begun by the first, and a '[' that is never
        /// closed adds no operand and raises no error.
        /// </summary>
        private static List<OperandNameInfo> ExtractOperandNames(string persistenceString)
        {
            List<OperandNameInfo> operandIndexInfos = new List<OperandNameInfo>();

            StringBuilder value = new StringBuilder();
            int? startIndex = null;
            for (var index = 0; index < persistenceString.Length; index++)
            {
                char c = persistenceString[index];
                bool addToValue = true;

                // detect placeholder
                if (c == '[')
                {
                    if (!IsEscaped(persistenceString, index))
                    {
                        addToValue = false;
                        startIndex = index;
                        value = new StringBuilder();
                    }
                    else
                    {
                        // The escape's second bracket is skipped, while the first is still
                        // appended to a name that is open.
                        index++; // skip next character
                    }
                }

                if (c == ']')
                {
                    if (!IsEscaped(persistenceString, index))
                    {
                        if (startIndex == null)
                        {
                            throw new NotSupportedException("Missing start index");
                        }

                        string operandACharacter = value.ToString();
                        if (string.IsNullOrEmpty(operandACharacter))
                        {
                            throw new NotSupportedException("Name missing within brackets");
                        }

                        addToValue = false;

                        // PersistenceName is the bracketed text, e.g. "[A]", and the two positions
                        // point at the brackets themselves.
                        OperandNameInfo operandNameInfo = new OperandNameInfo(operandACharacter, persistenceString.Substring(startIndex.Value, index - startIndex.Value + 1), startIndex.Value, index);
                        operandIndexInfos.Add(operandNameInfo);
                        startIndex = null;
                        value = null;
                    }
                    else
                    {
                        index++; // skip next index
                    }
                }

                if (addToValue && value != null)
                {
                    value.Append(c);
                }
            }

            return operandIndexInfos;
        }

        /// <summary>
        /// True when the character is followed by an identical one; the last character can never be
        /// escaped.
        /// </summary>
        private static bool IsEscaped(string persistenceString, int i)
        {
            if (i == (persistenceString.Length - 1))
            {
                return false;
            }
            else
            {
                if (persistenceString[i] == persistenceString[i + 1])
                {
                    return true;
                }
            }

            return false;
        }

        private static string ReplaceDecimalSeparator(string expression, string fromDecimalSeparator, string toDecimalSeparator)
        {
            List<OperandNameInfo> parameters;
            try
            {
                parameters = ExtractOperandNames(expression);
            }
            catch (Exception)
            {
                return expression;
            }

            int currentPosition = 0;
            StringBuilder textBuilder = new StringBuilder();

            for (var i = 0; i < parameters.Count; i++)
            {
                OperandNameInfo operand = parameters[i];

                var from = operand.FromIndex - 1;
                if (from >= currentPosition)
                {
                    string textPart = expression.Substring(currentPosition, from - currentPosition + 1);
                    textBuilder.Append(textPart.Replace(fromDecimalSeparator, toDecimalSeparator));
                }

                textBuilder.Append(expression.Substring(operand.FromIndex, operand.ToIndex - operand.FromIndex + 1));

                currentPosition = operand.ToIndex + 1;
            }

            // append the remainder of the original persistenceString after the last bracket
            var lastRealChar = expression.Length - 1;
            if (lastRealChar >= currentPosition)
            {
                string textPart = expression.Substring(currentPosition, lastRealChar - currentPosition + 1);
                textBuilder.Append(textPart.Replace(fromDecimalSeparator, toDecimalSeparator));
            }

            return textBuilder.ToString();
        }

        public class OperandValue
        {
            public int Index { get; private set; }

            public string Value { get; private set; }

            public OperandValue(int index, string value)
            {
                this.Index = index;
                this.Value = value;
            }
        }

        public class OperandNameInfo
        {
            public string DisplayName { get; private set; }

            public string PersistenceName { get; private set; }

            public int FromIndex { get; private set; }

            public int ToIndex { get; private set; }

            public OperandNameInfo(string displayName, string persistenceName, int fromIndex, int toIndex)
            {
                this.DisplayName = displayName;
                this.PersistenceName = persistenceName;
                this.FromIndex = fromIndex;
                this.ToIndex = toIndex;
            }
        }
    }
}
