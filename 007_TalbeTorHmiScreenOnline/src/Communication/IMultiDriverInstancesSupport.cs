namespace TalbeTor.HmiScreen.Online.Communication
{
	/// <summary>
	/// Support for multi-instancing
	/// </summary>
	public interface IMultiDriverInstancesSupport
	{
		/// <summary>
		/// Initialize the object with a config string (eg. comport name or ip-address)
		/// </summary>
		/// <param name="param"></param>
		void Initialize(string param);
	} // IMultiDriverInstancesSupport
}   // namespace TalbeTor.HmiScreen.Online.Communication
