namespace BrideVik.EndPointAccessAdapter.Interfaces {
	/// <summary>
	/// Keys accepted by EndPointAdapterDescription.GetExtendedProperty.
	/// </summary>
	public static class ExtendedPropertyNames {
		/// <summary>
		/// Address of the latest adapter implementation files.
		/// </summary>
		/// <see cref="EndPointAdapterDescription.GetExtendedProperty(string)"/>
		public const string LatestAdapterVersionUrl = nameof(LatestAdapterVersionUrl);
	}
}
