namespace BrideVik.EndPointAccessAdapter.Interfaces {
	/// <summary>
	/// Tells the host which field an adapter uses to find a data point.
	/// </summary>
	public enum DataPointIdentificationType {
		/// <summary>
		/// UHMI application's internal code would have the .Name string casted to UINT64, and call the endpoint adapter's data read/write operations
		/// using the .Name string as the data point's address. The adapter would then have "need" to map the .Id sent direction back to
		/// the .Name string.
		/// </summary>
		Name,
		/// <summary>
		/// The endpoint adapter would get the address string from the .Address string of <see cref="EndPointDataPoint"/>.
		/// </summary>
		Address
	}
}
