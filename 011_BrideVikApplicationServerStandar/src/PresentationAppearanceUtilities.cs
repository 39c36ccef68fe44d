using System;
using BrideVik.App.Base.PresentationDataServices._Upgrade._VersionSpecific._Helpers_1_28;

namespace BrideVik.ApplicationServer.Standard
{
    internal static class PresentationAppearanceUtilities
    {
        /// <summary>
        /// The value of a 1.28 appearance property from its written default; the 1.28 properties carry
        /// the same names as today's.
        /// </summary>
        public static object GetPresentationValue(string value, AppearancePropertyType_1_28 propertyType)
        {
            var currentType = (AppearancePropertyType)Enum.Parse(typeof(AppearancePropertyType), propertyType.ToString());
            return AppearanceConverter.CreateTypedDefaultValue(value, currentType);
        }
    }
}
