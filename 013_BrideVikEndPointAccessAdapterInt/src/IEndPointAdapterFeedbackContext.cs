namespace BrideVik.EndPointAccessAdapter.Interfaces {
	/// <summary>
	/// Callback used to acquire client information and to send feedback, while not preventing the adapter instances from being shared as singleton instances.
	/// </summary>
	/// <remarks>Introduced in Interfaces 1.4.6, UHMI Manager 1.4.6.</remarks>
	public interface IEndPointAdapterFeedbackContext {
		/// <summary>
		/// Passes feedback to the client without keeping per-client state in the adapter.
		/// </summary>
		void AddMessage(string message);

		string LanguageId { get; }
	}
}
