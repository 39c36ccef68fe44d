/*
 * String helpers for name/value pairs and for separator escaping, where a doubled control
 * character stands for one literal character. Escape puts the escape character before each control
 * character, so with the single-character overload "a;b" becomes "a;;b". SplitUnescaped reads that
 * form back, splitting on single separators and keeping doubled ones as literals. Unescape drops
 * one escape character from each pair. GetUnescapedNameValuePair cuts only at the first delimiter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BrideVik.EndPointAccessAdapter.Sql
{
	public static class EscapeUtilities
	{
		/// <summary>
		/// Returns false for null or empty input, no delimiter, or an empty name (delimiter at
		/// index 0). Example with '=': "a=b=c" gives name "a" and value "b=c"; "a=" gives name "a"
		/// and value null.
		/// </summary>
		public static bool GetUnescapedNameValuePair(string nameValuePair, char nameValueDelimiter, out string name, out string value)
		{
			name = null;
			value = null;

			if (string.IsNullOrEmpty(nameValuePair))
			{
				return false;
			}

			var indexOfFirstUnescapedDelimiter = nameValuePair.IndexOf(nameValueDelimiter);

			if (indexOfFirstUnescapedDelimiter < 1)
			{
				return false;
			}

			name = nameValuePair.Substring(0, indexOfFirstUnescapedDelimiter); 

			if (nameValuePair.Length - indexOfFirstUnescapedDelimiter > 1)
			{
				value = nameValuePair.Substring(indexOfFirstUnescapedDelimiter + 1, nameValuePair.Length - indexOfFirstUnescapedDelimiter - 1);
			}

			return true;
		}

		/// <summary>Splits a string at unescaped occurrences of separator.</summary>
		public static IEnumerable<string> SplitUnescaped(string text, char separator)
		{
			// Example with ';': "a;b;;c" yields "a" and "b;c". A single separator ends the piece,
			// which is emitted when the next non-separator arrives. A leading separator gives an
			// empty first piece (";a" gives "" and "a"), while a trailing one adds nothing.
			var result = new List<string>();

			if (text == null)
				return result;

			var stringBuilder = new StringBuilder(text.Length);
			bool isEscaped = false;

			foreach (var c in text)
			{
				if (c == separator && !isEscaped)
				{
					isEscaped = true;
				}
				else if (c == separator && isEscaped)
				{
					stringBuilder.Append(c);
					isEscaped = false;
				}
				else if (c != separator && isEscaped)
				{
					var sectionText = stringBuilder.ToString();
					result.Add(sectionText);
					stringBuilder.Clear();
					isEscaped = false;
				}

				if (c != separator && !isEscaped)
				{
					stringBuilder.Append(c);
				}
			}

			var last = stringBuilder.ToString();
			if (!string.IsNullOrEmpty(last))
			{
				result.Add(last);
			}

			return result;
		}

		public static string Escape(string text, char escapeCharacter)
		{
			return Escape(text, escapeCharacter.ToString(), escapeCharacter);
		}

		/// <summary>
		/// Every character found in controlChars gets escapeCharacter in front of it; characters
		/// not in the set are copied unchanged.
		/// </summary>
		public static string Escape(string text, string controlChars, char escapeCharacter)
		{
			if (text == null)
				return null;

			var stringBuilder = new StringBuilder(text.Length + 3);

			foreach (var c in text)
			{
				if (controlChars.Contains(c))
				{
					stringBuilder.Append(escapeCharacter);
				}

				stringBuilder.Append(c);
			}

			return stringBuilder.ToString();
		}


		private static string Unescape(string text, char escapeCharacter)
		{
			if (text == null)
				return null;

			var stringBuilder = new StringBuilder(text.Length);
			bool isEscaped = false;

			foreach (var c in text)
			{
				// The flag turns on at an escape character only if the previous one was not
				// consumed, so with ';' the text "a;;b" becomes "a;b" and "a;b" becomes "ab".
				isEscaped = escapeCharacter == c && !isEscaped;
				if (!isEscaped)
				{
					stringBuilder.Append(c);
				}
			}

			return stringBuilder.ToString();
		}
	}
}
