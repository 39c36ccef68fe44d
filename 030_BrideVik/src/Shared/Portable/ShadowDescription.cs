/*
 * Holds an immutable drop shadow, made of X and Y offsets, a blur radius and a color string, and
 * converts it to and from a comma-separated list of Key=Value pairs. ToString writes all four keys
 * in a fixed order with invariant-culture numbers. FromString reads the pairs back in any order,
 * and any key that is absent keeps its default of zero or null.
 */
using System.Text;

namespace BrideVik.Shared.Portable
{
	public class ShadowDescription
	{
		/// <summary>
		/// Joins the pairs in ToString and, as a char array, splits them again in FromString.
		/// </summary>
		private const string m_PropertySeparator = ",";

		public ShadowDescription(double dropOffsetX, double dropOffsetY, double blurRadius, string color)
		{
			DropOffsetX = dropOffsetX;
			DropOffsetY = dropOffsetY;
			BlurRadius = blurRadius;
			Color = color;
		}

		public string Color { get; }

		public double BlurRadius { get; }

		public double DropOffsetX { get; }

		public double DropOffsetY { get; }

		public override string ToString()
		{
			// For example, new ShadowDescription(2, -3, 1.5, "Black") gives
			// "DropOffsetX=2,DropOffsetY=-3,BlurRadius=1.5,Color=Black".
			var stringBuilder = new StringBuilder();
			stringBuilder.Append("DropOffsetX=");
			// Invariant culture writes '.' as the decimal point, which matches the invariant
			// parsing in FromString whatever the current culture is.
			stringBuilder.Append(DropOffsetX.ToString(System.Globalization.CultureInfo.InvariantCulture));
			stringBuilder.Append(m_PropertySeparator);
			stringBuilder.Append("DropOffsetY=");
			stringBuilder.Append(DropOffsetY.ToString(System.Globalization.CultureInfo.InvariantCulture));
			stringBuilder.Append(m_PropertySeparator);
			stringBuilder.Append("BlurRadius=");
			stringBuilder.Append(BlurRadius.ToString(System.Globalization.CultureInfo.InvariantCulture));
			stringBuilder.Append(m_PropertySeparator);
			stringBuilder.Append("Color=");
			stringBuilder.Append(Color);
			return stringBuilder.ToString();
		}

		public static ShadowDescription FromString(string shadowDescription)
		{
			// Null or empty input gives zero offsets, zero blur and no color, which
			// IsShadowDefined treats as undefined.
			if (string.IsNullOrEmpty(shadowDescription))
				return new ShadowDescription(0, 0, 0, null);

			var allPropertyAssignments = shadowDescription.Split(m_PropertySeparator.ToCharArray());
			double dropOffsetX = 0.0;
			double dropOffsetY = 0.0;
			double blurRadius = 0.0;
			string color = null;

			foreach (var propertyAssignment in allPropertyAssignments)
			{
				// Unknown keys are skipped. A known key with no '=' throws when index 1 is read,
				// and a number that is not valid throws from double.Parse.
				var keyAndValue = propertyAssignment.Split('=');
				if (keyAndValue[0] == "DropOffsetX")
					dropOffsetX = double.Parse(keyAndValue[1], System.Globalization.CultureInfo.InvariantCulture);
				else if (keyAndValue[0] == "DropOffsetY")
					dropOffsetY = double.Parse(keyAndValue[1], System.Globalization.CultureInfo.InvariantCulture);
				if (keyAndValue[0] == "BlurRadius")
					blurRadius = double.Parse(keyAndValue[1], System.Globalization.CultureInfo.InvariantCulture);
				else if (keyAndValue[0] == "Color")
					color = keyAndValue[1];
			}
			return new ShadowDescription(dropOffsetX, dropOffsetY, blurRadius, color);
		}
	}
}
