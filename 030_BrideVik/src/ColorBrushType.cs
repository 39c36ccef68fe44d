/*
 * Enumerates brush fill styles: solid, or a horizontal, vertical or radial gradient.
 */
namespace BrideVik
{
	public enum ColorBrushType
	{
		Solid = 0,
		HorizontalGradient = 1,
		VerticalGradient = 2,
		RadialGradient = 3
	}
}
