using System.ComponentModel;

namespace BrideVik.EndPointAccessAdapter.Interfaces {
	/// <summary>
	/// Members have explicit numbers starting at 1, so the default value 0 is not a defined member.
	/// </summary>
	public enum NamedParameterType {
		/// <summary>
		/// Free entry string value.
		/// Coded as text box with space for few characters in configuration application.
		/// </summary>
		String = 1,
		/// <summary>
		/// Selection from a list of values.
		/// <see cref="OnlineNamedParameterDescription.StandardValues" />
		/// Coded as combo box in configuration application.
		/// </summary>
		PredefinedValues = 2,
		/// <summary>
		/// A list of values is retrieved from the provided <see cref="TypeConverter.GetStandardValues()"/>, and <see cref="TypeConverter.ConvertFrom(object)"/> is used
		/// to convert the value to .NET object. Both <see cref="TypeConverter.GetStandardValuesExclusive()"/>, <see cref="TypeConverter.GetStandardValuesSupported()"/>
		/// are required by the configuration application.
		///
		/// For example with type System.Int32 a <see cref="System.ComponentModel.Int32Converter"/> may be provided, thus the underlying value
		/// of the selection would be of type System.Int32 in the end, no less, no more precise.
		/// </summary>
		UseConverter = 3,
		/// <summary>
		/// Free entry password value.
		/// Coded as password box with space for few characters in configuration application.
		/// </summary>
		/// <see cref="NamedParameterType.LargeString"/>
		/// <see cref="NamedParameterType.FileString"/>
		PasswordString = 4,
		/// <summary>
		/// Free entry string value.
		/// Coded as multiline text box in configuration application.
		/// </summary>
		LargeString = 5,
		/// <summary>
		/// Free entry with a button that opens a standard file or folder browser;
		/// the selected value is the full path of the file or folder.
		/// </summary>
		/// <remarks>Introduced in Interfaces 1.6.4.</remarks>
		FileString = 6,
	}
}
