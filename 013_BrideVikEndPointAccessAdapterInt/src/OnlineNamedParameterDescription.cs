using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	/// <summary>
	/// Describes one configurable adapter parameter for the configuration UI.
	/// </summary>
	public class OnlineNamedParameterDescription {
		public string Name { get; }
		public string DisplayName { get; }
		/// <summary>
		/// Stays null when the shorter constructor is used.
		/// </summary>
		public string DescriptionText { get; }
		public NamedParameterType Type { get; }
		public TypeConverter Converter { get; }
		public IEnumerable<StandardValue> StandardValues { get; }
		public string DefaultValue { get; }
		public string InitValue { get; }
		public OnlineNamedParameterDescription(
			string name,
			string displayName,
			NamedParameterType type,
			TypeConverter converter,
			string defaultValue,
			IEnumerable<StandardValue> standardValues
		) {
			Name = name;
			DisplayName = displayName;
			Type = type;
			Converter = converter;
			DefaultValue = defaultValue;
			StandardValues = standardValues;
			// InitValue falls back to the default because this constructor takes no initial value.
			InitValue = defaultValue;
		}
		public OnlineNamedParameterDescription(
			string name,
			string displayName,
			NamedParameterType type,
			TypeConverter converter,
			string defaultValue
		) : this(name, displayName, type, converter, defaultValue, null) {
		}
		/// <param name="initValue">Default value for the 'Name=Value' pair text box in the UI. If null, this.DefaultValue is used.</param>
		public OnlineNamedParameterDescription(
			string name,
			string displayName,
			NamedParameterType type,
			TypeConverter converter,
			string defaultValue,
			IEnumerable<StandardValue> standardValues,
			string descriptionText,
			string initValue = null
		) {
			Name = name;
			DisplayName = displayName;
			Type = type;
			Converter = converter;
			DefaultValue = defaultValue;
			StandardValues = standardValues;
			DescriptionText = descriptionText;
			// A null initValue falls back to defaultValue; an empty string is kept as it is.
			InitValue = initValue ?? defaultValue;
		}
		/// <returns>Parameter value convertible to a .NET type, in the culture given by cultureInfo.
		///	If the value's type is PredefinedValues and the value doesn't belong to the standard values, the value is returned
		/// unchanged. If the value's type is UseConverter and the conversion fails, an error message is returned.
		/// If the value is null or empty, null is returned.</returns>
		public string GetDisplayText(string invariantValue, CultureInfo cultureInfo) {
			// Culture is checked before the empty-value shortcut, so a null culture throws even
			// for an empty value.
			if (cultureInfo == null) throw new ArgumentNullException(nameof(cultureInfo));

			if (string.IsNullOrEmpty(invariantValue))
				return null;

			try {
				if (Type == NamedParameterType.PredefinedValues) {
					// Throws if StandardValues is null; the catch below then returns "<Error>"
					// instead of the raw value.
					var displayValue = StandardValues.FirstOrDefault(a => a.Value == invariantValue)?.DisplayName;
					if (string.IsNullOrEmpty(displayValue))
						return invariantValue;
					return displayValue;

				} else if (Converter == null) {
					// Without a converter the stored text is shown unchanged.
					return invariantValue;
				}

				// Convert using the converter's native UI culture since we do not get/remember the
				// CultureInfo that the values had initially assigned with.
				var invariantObject = Converter.ConvertFromString(null, CultureInfo.InvariantCulture, invariantValue);
				if (invariantObject == null)
					return null;

				// Formats with the cultureInfo argument.
				return Converter.ConvertToString(null, cultureInfo, invariantObject);
			} catch (Exception) {
				// Any parse or format failure becomes this marker text, so the method does not
				// throw here.
				return "<Error>";
			}
		}
	}
}
