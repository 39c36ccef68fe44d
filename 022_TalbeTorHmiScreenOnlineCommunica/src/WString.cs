namespace TalbeTor.HmiScreen.Online.Communication
{
	/// <summary>
/// Marker type representing the plc WSTRING data type.
/// </summary>
public sealed class WString
    {
        /// <summary>
        /// Never holds text; only its type is used to tell WSTRING apart from STRING.
        /// </summary>
        public WString()
        {
        }
    }
}
