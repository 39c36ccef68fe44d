/*
 * How content scrolls: not at all, vertically, or both horizontally and vertically.
 */
namespace BrideVik
{
	public enum ScrollViewerMode
	{
        None,
		Vertically,
		HorizontallyAndVertically
	}
}
