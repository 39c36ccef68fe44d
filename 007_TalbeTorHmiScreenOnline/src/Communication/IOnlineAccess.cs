using System.Collections.Generic;

namespace TalbeTor.HmiScreen.Online.Communication
{
	/// <summary>
	/// Driver interface
	/// </summary>
	public interface IOnlineAccess
	{
		/// <summary>
		/// Get values into the online values. Results are in the value, extendedValue and qualidy properties of the IOnlineValues
		/// </summary>
		/// <param name="values">Online values to set</param>
		OnlineOperationResult GetValues(IEnumerable<IOnlineValue> values);

		/// <summary>
		/// Set values of an IOnlineValue. Results are in the qualidy property.
		/// </summary>
		/// <param name="values">Online values to set</param>
		OnlineOperationResult SetValues(IEnumerable<IOnlineValue> values);
	} // IOnlineAccess
}   // namespace TalbeTor.HmiScreen.Online.Communication
