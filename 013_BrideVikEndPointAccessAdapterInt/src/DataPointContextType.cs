namespace BrideVik.EndPointAccessAdapter.Interfaces {
	/// <summary>
	/// Keep in sync with "DataPointContext" in UHMI high-cube.
	/// </summary>
	public enum DataPointContextType {
		/// <summary>
		/// Global is the default value.
		/// </summary>
		Global,
		Language,
		User
	}
}
