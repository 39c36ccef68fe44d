/*
 * Builds and caches localized display entries for the values of an enum, or for true and false
 * when TEnum is bool. Each entry is created through the parameterless constructor of
 * TSpecificEntry, gets its value, and gets a text looked up in TextService by an id made from the
 * entry's prefix, a type name and the value. The cache is a static field, so each closed pair of
 * generic arguments keeps its own list. It is filled on the first AllEntries read, and lookups
 * then search that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrideVik
{
	public class EnumEntry<TEnum,TSpecificEntry> : EnumEntryBase<TEnum> where TEnum : struct where TSpecificEntry : EnumEntryBase<TEnum>, new()
	{
		/// <summary>
		/// Filled lazily by AllEntries and never rebuilt after that.
		/// </summary>
		static List<TSpecificEntry> m_AllEntries;

		public static TSpecificEntry Create(object value)
		{
			// With the default prefix, an enum named Color and the value Red give the text id
			// "Entries.Color.Red".
			var enumValue = typeof(TEnum).Name;
			if (typeof(TEnum) == typeof(bool))
			{
				// For bool, the specific entry type's name is used instead of "Boolean", so each
				// bool-based entry type gets its own text ids.
				enumValue = typeof(TSpecificEntry).Name;
			}
			
			var result = new TSpecificEntry();
			var textId = result.TextIdPrefix + enumValue + "." + value.ToString();
			
			result.Initialize(value, TextService.UiInstance.GetText(textId));
			
			return result;
		}
		
		public static TSpecificEntry Create(object value, IMultiLanguageText text)
		{
			var result = new TSpecificEntry();
			result.Initialize(value, text);
			
			return result;
		}
		
		protected static List<TSpecificEntry> CreateEntries()
		{
			var enums = new List<TSpecificEntry>();
			
			if (typeof(TEnum) == typeof(bool))
			{
				enums.Add(EnumEntry<TEnum, TSpecificEntry>.Create(true));
				enums.Add(EnumEntry<TEnum, TSpecificEntry>.Create(false));

				return enums;
			}

			var values = Enum.GetValues(typeof (TEnum)).Cast<TEnum>();
			return CreateEnumEntries(values);
		}

		protected static List<TSpecificEntry> GetFilteredEntries(IEnumerable<TEnum> enums)
		{
			var result = new List<TSpecificEntry>();
			foreach (var value in enums)
			{
				var enumValue = value;
				// A value with no matching entry adds null to the result.
				result.Add(EnumEntry<TEnum, TSpecificEntry>.AllEntries.FirstOrDefault(a => a.Value.Equals(enumValue)));
			}

			return result;
		}
		
		static List<TSpecificEntry> CreateEnumEntries(IEnumerable<TEnum> enums)
		{
			var result = new List<TSpecificEntry>();
			
			foreach (var value in enums)
			{
				result.Add(EnumEntry<TEnum, TSpecificEntry>.Create(value));
			}
			return result;
		}
		
		public static IEnumerable<TSpecificEntry> AllEntries
		{
			get
			{
				if (m_AllEntries == null)
				{
					m_AllEntries = CreateEntries();
				}

				// A copy is returned, so callers cannot change the cached list.
				return m_AllEntries.ToArray();
			}
		}

		public static IMultiLanguageText GetDisplayName(TEnum enumValue)
		{
			// Returns null when no entry has this value.
			var expectedEntry = AllEntries.FirstOrDefault(a => a.Value.Equals(enumValue)) as EnumEntryBase<TEnum>;
			if (expectedEntry == null)
			{
				return null;
			}

			return expectedEntry.DisplayName;
		}
		
		public static int IndexOf(TEnum enumValue)
		{
			var entries = AllEntries.ToList();
			// First throws InvalidOperationException when no entry has this value.
			var result = entries.First(a => a.Value.Equals(enumValue));
			return entries.IndexOf(result);
		}
	}
}
