/*
 * Converts a list of message text parameters to and from one encoded string by calling
 * DelimitStringsUtilities with ',' and '|' as the two delimiter characters.
 */
using System.Collections.Generic;
using System.Linq;

namespace BrideVik.Shared.Portable
{
	public static class MessageDataPointsUtilities
	{
		public static string BuildMessageTextParameters(IEnumerable<string> rawMessageTextParameters)
		{
			// A null list encodes as null, not as an empty string.
			if (rawMessageTextParameters == null)
				return null;

			return DelimitStringsUtilities.Join(rawMessageTextParameters.ToArray(), ',', '|');
		}

		public static IEnumerable<string> GetMessageTextParameters(string encodedString)
		{
			return DelimitStringsUtilities.Split(encodedString, ',', '|');
		}
	}
}
