/*
 * Holds the constant appearance values of one legacy item appearance type. Each color string is
 * wrapped in its own ColorAppearanceDescription in Constant mode, while font style and size are
 * stored as given and may be null.
 */
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.App;

namespace BrideVik.ApplicationServer.Standard.AppUpgraders.Upgrade_1_27
{
    public class OldConstantItemAppearance
    {
        public ColorAppearanceDescription ForegroundColor { get; }
        public ColorAppearanceDescription BackgroundColor { get; }
        public ColorAppearanceDescription BorderColor { get; }
        public OldFontStyleType? FontStyleType { get; }
        public double? FontSize { get; }
        public ColorAppearanceDescription GenericColor1 { get; }
        
        public OldConstantItemAppearance(string foregroundColor, string backgroundColor, string borderColor, OldFontStyleType? fontstyleType, double? fontSize, string genericColor1 = null)
        {
            this.ForegroundColor = CreateColorAppearanceData(foregroundColor);
            this.BackgroundColor = CreateColorAppearanceData(backgroundColor);
            this.BorderColor = CreateColorAppearanceData(borderColor);
            this.FontStyleType = fontstyleType;
            this.FontSize = fontSize;
            // genericColor1 defaults to null but is still wrapped, so GenericColor1 is never null,
            // though its Color can be.
            this.GenericColor1 = CreateColorAppearanceData(genericColor1);
        }

        /// <summary>
        /// Each call builds a new object, so no two color properties share an instance. Callers
        /// that change a returned color's fields change this appearance for every later reader.
        /// </summary>
        private ColorAppearanceDescription CreateColorAppearanceData(string htmlColor)
        {
            ColorAppearanceDescription colorAppearanceData = new ColorAppearanceDescription();
            colorAppearanceData.Color = htmlColor;
            colorAppearanceData.Mode = ColorAppearanceMode.Constant;
            return colorAppearanceData;
        }
    }
}
