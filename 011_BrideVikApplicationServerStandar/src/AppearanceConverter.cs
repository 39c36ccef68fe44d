using System;
using System.Globalization;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.AppUpgraders;

namespace BrideVik.ApplicationServer.Standard
{
    /// <summary>
    /// Turns an appearance default as written in the element lists ("True", "14", "Left",
    /// "6,6,6,6", "#FF252E54", "0, 0, 0") into the value of the appearance property it belongs to.
    /// </summary>
    internal static class AppearanceConverter
    {
        public static object CreateTypedDefaultValue(string value, AppearancePropertyType propertyType)
        {
            if (value == null)
                return null;

            Type type = AppearanceUpgradeHelper.GetPropertyInfo(propertyType).PropertyType;
            type = Nullable.GetUnderlyingType(type) ?? type;

            if (type == typeof(string))
                return value;
            if (type == typeof(ColorAppearanceDescription))
                return new ColorAppearanceDescription { Mode = ColorAppearanceMode.Constant, Color = ToHtmlColor(value) };
            if (type == typeof(double))
                return double.Parse(value, CultureInfo.InvariantCulture);
            if (type == typeof(bool))
                return bool.Parse(value);
            if (type.IsEnum)
                return Enum.Parse(type, value, true);

            // Four numbers in WPF order: Thickness left,top,right,bottom; CornerRadius clockwise from top left.
            double[] numbers = value.Split(',').Select(a => double.Parse(a.Trim(), CultureInfo.InvariantCulture)).ToArray();
            if (numbers.Length == 1)
                numbers = new[] { numbers[0], numbers[0], numbers[0], numbers[0] };
            if (type == typeof(MarginDescription))
                return new MarginDescription { Left = numbers[0], Top = numbers[1], Right = numbers[2], Bottom = numbers[3] };
            if (type == typeof(CornerRadiusDescription))
                return new CornerRadiusDescription { TopLeft = numbers[0], TopRight = numbers[1], BottomRight = numbers[2], BottomLeft = numbers[3] };

            throw new NotSupportedException(propertyType + ": " + type);
        }

        /// <summary>"a, r, g, b" or "r, g, b" in decimal becomes "#AARRGGBB"; anything else stays as it is.</summary>
        public static string ToHtmlColor(string value)
        {
            string[] parts = value.Split(',');
            if (parts.Length < 3 || parts.Length > 4)
                return value;
            var bytes = parts.Select(a => byte.Parse(a.Trim(), CultureInfo.InvariantCulture)).ToList();
            if (bytes.Count == 3)
                bytes.Insert(0, 255);
            return "#" + string.Concat(bytes.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
        }
    }
}
