/*
 * Splitter panel kinds: expand toward one of four sides, or a close button only.
 */
namespace BrideVik
{
	public enum SplitterPanelType
	{
		ExpandRight,
		ExpandLeft,
		ExpandTop,
		ExpandBottom,
		CloseButtonOnly
	}
}
