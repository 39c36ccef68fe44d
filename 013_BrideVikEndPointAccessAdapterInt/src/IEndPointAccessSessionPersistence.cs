namespace BrideVik.EndPointAccessAdapter.Interfaces {
	/// <remarks>
	/// These methods are currently not called by the UHMI framework. (Since 0.2.0)
	/// The idea is that rather than using cookies, the adapter implementor can use these methods if using HTTP
	/// or other protocol that preserve the session object in the client-side.
	/// </remarks>
	public interface IEndPointAccessSessionPersistence {
		/// <summary>
		/// Returns the values that a later Load call takes back.
		/// </summary>
		EndPointAccessSessionPersistenceValue[] Save();
		void Load(EndPointAccessSessionPersistenceValue[] savedData);
	}
}
