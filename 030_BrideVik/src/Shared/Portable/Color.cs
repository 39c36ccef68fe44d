using System;
using System.Globalization;

namespace BrideVik.Shared.Portable
{
	/// <summary>
	/// Platform independent ARGB color. Html strings are "#RRGGBB" or "#AARRGGBB" (alpha first, as
	/// HtmlColorCreator writes them).
	/// </summary>
	public class Color
	{
		public byte R { get; }

		public byte G { get; }

		public byte B { get; }

		public byte A { get; }

		public Color(byte r, byte g, byte b, byte a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		/// <summary>
		/// A null or malformed string throws a FormatException when throwOnError is set, otherwise it
		/// gives opaque black.
		/// </summary>
		public Color(string htmlColor, bool throwOnError)
		{
			A = 255;
			string hex = htmlColor?.Trim().TrimStart('#');
			uint value;
			if (hex == null || (hex.Length != 6 && hex.Length != 8)
				|| !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
			{
				if (throwOnError)
				{
					throw new FormatException($"Invalid html color '{htmlColor}'.");
				}
				return;
			}

			if (hex.Length == 8)
			{
				A = (byte)(value >> 24);
			}
			R = (byte)(value >> 16);
			G = (byte)(value >> 8);
			B = (byte)value;
		}

		public Color(Color color, byte a) : this(color.R, color.G, color.B, a)
		{
		}
	}
}
