/*
 * Extension helpers that report how far a shadow reaches on each axis and whether it should be
 * drawn.
 */
using System;

namespace BrideVik.Shared.Portable
{
	public static class ShadowDescriptionExtensions
	{
		public static double TotalOffsetX(this ShadowDescription shadowDescription)
		{
			if (!IsShadowDefined(shadowDescription))
				return 0;
			// Adds the blur to the size of the offset and keeps the offset's sign, so DropOffsetX
			// -4 with BlurRadius 2 gives -6, and a zero offset gives 0 whatever the blur.
			return (Math.Abs(shadowDescription.DropOffsetX) + shadowDescription.BlurRadius) *
				   Math.Sign(shadowDescription.DropOffsetX);
		}

		public static double TotalOffsetY(this ShadowDescription shadowDescription)
		{
			if (!IsShadowDefined(shadowDescription))
				return 0;
			return (Math.Abs(shadowDescription.DropOffsetY) + shadowDescription.BlurRadius) *
				   Math.Sign(shadowDescription.DropOffsetY);
		}

		public static bool IsShadowDefined(this ShadowDescription shadowDescription)
		{
			if (shadowDescription == null)
				return false;
			// Blur and color are ignored here, so a shadow with both offsets at zero counts as
			// undefined.
			return shadowDescription.DropOffsetX != 0 || shadowDescription.DropOffsetY != 0;
		}

		public static bool IsShadowSupported(this ShadowDescription shadowDescription,
											 bool isAbsoluteLayouted)
		{
			// A defined shadow is supported only when the caller reports an absolute layout.
			return IsShadowDefined(shadowDescription) && isAbsoluteLayouted;
		}
	}
}
