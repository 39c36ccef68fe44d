using System;
using BrideVik.App.Base.PresentationDataServices._Upgrade._VersionSpecific._Helpers_1_28;

namespace BrideVik.ApplicationServer.Standard
{
    internal static class PresentationAppearanceUtilities
    {
        /// <summary>
        /// The value of a 1.28 appearance property from its written default; the 1.28 properties carry
        /// the same names as today's. A 1.28 color is the color text itself.
        /// </summary>
        public static object GetPresentationValue(string value, AppearancePropertyType_1_28 propertyType)
        {
            if (value != null && propertyType.ToString().EndsWith("Color", StringComparison.Ordinal))
                return AppearanceConverter.ToHtmlColor(value);

            var currentType = (AppearancePropertyType)Enum.Parse(typeof(AppearancePropertyType), propertyType.ToString());
            return AppearanceConverter.CreateTypedDefaultValue(value, currentType);
        }
    }
}
