/*
 * Symbol kinds for a notes panel: info or warning.
 */
namespace BrideVik
{
	public enum NotesPanelSymbolType
	{
		Info,
		Warning
	}
}
