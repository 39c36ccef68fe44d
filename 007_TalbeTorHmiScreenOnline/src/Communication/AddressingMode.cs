namespace TalbeTor.HmiScreen.Online.Communication
{
	/// <summary>
	/// Addressingmode (Symbolic addressing is default if unknown)
	/// </summary>
	public enum AddressingMode
	{
		/// <summary>
		/// Symbols are strings
		/// </summary>
		Symbolic,

		/// <summary>
		/// Symbols are byte indexes
		/// </summary>
		Register,
	} // AddressingMode
}   // namespace TalbeTor.HmiScreen.Online.Communication
