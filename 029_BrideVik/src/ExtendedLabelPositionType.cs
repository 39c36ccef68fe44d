/*
 * Names the two label positions: top or left.
 */
namespace BrideVik
{
	public enum ExtendedLabelPositionType
	{
		Top,
		Left
	}
}
