/*
 * Converts lists of (recipe type, value) pairs to a single string for data points and back, using
 * KeyValuePairEscaper for the pair encoding. Timestamps are written with the invariant culture and
 * read back as UTC. Enum states are written by name. An empty input list serializes to null, and a
 * null or empty string parses to an empty list, so the two ends agree on "nothing".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
	public static class RecipesDataPointValueHelper
	{
		public static string ModifiedOnToString(IEnumerable<Tuple<string, DateTime>> timestampsUtc)
		{
			// A null sequence makes Any throw ArgumentNullException; only an empty one gives null.
			if (!timestampsUtc.Any())
				return null;

			// The invariant culture's default DateTime format has whole seconds only, so
			// sub-second parts are lost when the string is read back.
			return KeyValuePairEscaper.Serialize(timestampsUtc.Select(a => new Tuple<string, string>(a.Item1, a.Item2.ToString(System.Globalization.CultureInfo.InvariantCulture))).ToArray());
		}

		public static string RecipeTypesActiveDatasetPathToString(IEnumerable<Tuple<string, string>> paths)
		{
			if (!paths.Any())
				return null;

			return KeyValuePairEscaper.Serialize(paths);
		}

		public static string RecipeTypesActiveDatasetStateToString(IEnumerable<Tuple<string, ActiveDatasetState>> states)
		{
			if (!states.Any())
				return null;

			return KeyValuePairEscaper.Serialize(states.Select(a => new Tuple<string, string>(a.Item1, a.Item2.ToString())).ToArray());
		}

		public static IEnumerable<Tuple<string, DateTime>> ModifiedOnFromString(string stringValue)
		{
			if (string.IsNullOrEmpty(stringValue))
				return new List<Tuple<string, DateTime>>();

			return KeyValuePairEscaper.Deserialize(stringValue).Select(a => new Tuple<string, DateTime>(a.Item1, GetDateTimeUtc(a.Item2))).ToArray();
		}

		public static IEnumerable<Tuple<string, ActiveDatasetState>> RecipeTypesActiveDatasetStateFromString(string stringValue)
		{
			if (string.IsNullOrEmpty(stringValue))
				return new List<Tuple<string, ActiveDatasetState>>();

			// Enum.Parse is case-sensitive here and throws on a name that is not an
			// ActiveDatasetState member.
			return KeyValuePairEscaper.Deserialize(stringValue).Select(a => new Tuple<string, ActiveDatasetState>(a.Item1, (ActiveDatasetState)Enum.Parse(typeof(ActiveDatasetState), a.Item2))).ToArray();
		}

		private static DateTime GetDateTimeUtc(string stringValue)
		{
			// The parsed value gets Kind Utc whatever the string held; no time-zone conversion is
			// done.
			return DateTime.SpecifyKind(DateTime.Parse(stringValue, System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Utc);
		}

	}
}
