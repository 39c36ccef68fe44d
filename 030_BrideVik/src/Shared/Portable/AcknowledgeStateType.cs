namespace BrideVik.Shared.Portable
{
	/// <summary>
	/// What an operator can do about a message with respect to acknowledging it.
	/// </summary>
	public enum AcknowledgeStateType
	{
		None,
		CanAcknowledge,
		CannotAcknowledge,
		Acknowledged
	}
}
