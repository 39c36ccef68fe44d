/*
 * Turns a sequence of string pairs into one "key=value;key=value" string and back. Inside keys and
 * values, '=', ';' and backslash are escaped with a backslash. Deserialize finds separators that
 * are not preceded by an odd run of backslashes and then unescapes each part.
 */
using System.Collections.Generic;
using System.Text;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
	public class KeyValuePairEscaper
	{
		/// <summary>
		/// Null input gives null and an empty sequence gives ""; for example ("a=b","c") gives
		/// "a\=b=c". A null key or value adds nothing and comes back as "".
		/// </summary>
		public static string Serialize(IEnumerable<System.Tuple<string, string>> keyValuePairs)
		{
			if (keyValuePairs == null)
			{
				return null;
			}

			var sb = new StringBuilder();
			foreach (var kvp in keyValuePairs)
			{
				if (sb.Length > 0)
				{
					sb.Append(';');
				}

				string escapedKey = EscapeString(kvp.Item1);
				string escapedValue = EscapeString(kvp.Item2);

				sb.Append(escapedKey);
				sb.Append('=');
				sb.Append(escapedValue);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Splits at the first unescaped '=' and the next unescaped ';'; for example "a\=b=c;d=e"
		/// skips the escaped '=' at index 2, splits at index 4 and yields ("a=b","c") and
		/// ("d","e").
		/// </summary>
		public static IEnumerable<System.Tuple<string, string>> Deserialize(string serialized)
		{
			if (serialized == null)
			{
				return null;
			}

			var keyValuePairs = new List<System.Tuple<string, string>>();
			int length = serialized.Length;
			int i = 0;

			while (i < length)
			{
				int keyStart = i;
				int equalIndex = -1;
				int valueStart = -1;

				// find the '=' that is not escaped
				while (i < length)
				{
					if (serialized[i] == '=')
					{
						if (!IsEscaped(serialized, i))
						{
							equalIndex = i;
							valueStart = i + 1;
							break;
						}
					}
					i++;
				}

				// Trailing text without an unescaped '=' is dropped, so "a=1;b" yields only
				// ("a","1").
				if (equalIndex == -1)
				{
					// no more '=' found
					break;
				}

				// find the ';' that is not escaped
				int semicolonIndex = -1;
				// The value scan stops only at ';', so an unescaped '=' stays in the value:
				// "a=b=c" yields ("a","b=c").
				while (i < length)
				{
					if (serialized[i] == ';')
					{
						if (!IsEscaped(serialized, i))
						{
							semicolonIndex = i;
							break;
						}
					}
					i++;
				}

				if (semicolonIndex == -1)
				{
					// serialized ends without a ';'
					semicolonIndex = serialized.Length;
				}

				string escapedKey = serialized.Substring(keyStart, equalIndex - keyStart);
				string escapedValue = serialized.Substring(valueStart, semicolonIndex - valueStart);

				string key = UnescapeString(escapedKey);
				string value = UnescapeString(escapedValue);

				keyValuePairs.Add(new System.Tuple<string, string>(key, value));

				// If the ';' was the last character, i reaches the length and no empty pair is
				// added.
				i = semicolonIndex + 1; // move to next after ';'
			}

			return keyValuePairs;
		}

		// Example usage:
		public static void Main(string[] args)
		{
			var keyValuePairs = new List<System.Tuple<string, string>>
			{
				new System.Tuple<string, string>("value1", "hello"),
				new System.Tuple<string, string>("value2", "x"),
				new System.Tuple<string, string>("value3", "abc"),
				new System.Tuple<string, string>("complex\\=key", "complex\\;value")
			};

			string serialized = Serialize(keyValuePairs);
			System.Console.WriteLine("Serialized: " + serialized);

			var deserialized = Deserialize(serialized);
			foreach (var kvp in deserialized)
			{
				System.Console.WriteLine("Key: " + kvp.Item1 + ", Value: " + kvp.Item2);
			}
		}

		// a character is escaped if it is preceded by an odd number of backslashes
		private static bool IsEscaped(string text, int index)
		{
			int backslashCount = 0;
			for (int j = index - 1; j >= 0 && text[j] == '\\'; j--)
			{
				backslashCount++;
			}
			return backslashCount % 2 == 1;
		}

		private static string EscapeString(string input)
		{
			if (input == null)
			{
				return null;
			}

			var sb = new StringBuilder(input.Length);
			foreach (char c in input)
			{
				switch (c)
				{
					case '=':
						sb.Append("\\=");
						break;

					case ';':
						sb.Append("\\;");
						break;

					// Doubling the backslash keeps a value ending in one, such as "x\", from
					// escaping the following ';'.
					case '\\':
						sb.Append("\\\\");
						break;

					default:
						sb.Append(c);
						break;
				}
			}
			return sb.ToString();
		}

		private static string UnescapeString(string input)
		{
			if (input == null)
			{
				return null;
			}

			var sb = new StringBuilder(input.Length);
			for (int i = 0; i < input.Length; i++)
			{
				if (input[i] == '\\' && i + 1 < input.Length)
				{
					switch (input[i + 1])
					{
						case '=':
							sb.Append('=');
							i++; // skip next char
							break;

						case ';':
							sb.Append(';');
							i++;
							break;

						case '\\':
							sb.Append('\\');
							i++;
							break;

						// An unknown pair such as "\n" keeps the backslash, and the next character
						// is copied on the following pass; a lone trailing backslash is kept too.
						default:
							// Unknown escape, but we'll just keep backslash as is.
							sb.Append(input[i]);
							break;
					}
				}
				else
				{
					sb.Append(input[i]);
				}
			}
			return sb.ToString();
		}
	}
}
