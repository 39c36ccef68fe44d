/*
 * Appearance property numbers from an older layout without FontFamily and the later blocks, so
 * ImageWidth is 13 here but 14 in AppearancePropertyType. The same number can therefore name
 * different properties in the two enums.
 */
namespace BrideVik.App.Base.PresentationDataServices._Upgrade._VersionSpecific._Helpers_1_28
{
    public enum AppearancePropertyType_1_28
    {
        BackgroundColor,
        BorderColor,
        StrokeThickness,
        CornerRadius,
        BorderPositionOptions,
        IsAutoCornerRadiusEnabled,
        Margin,
        VerticalAlignment,
        HorizontalAlignment,

        FontStyleType,
        FontSize,
        ForegroundColor,
        IsUnderlined,

        ImageWidth,
        IsAutoImageWidthEnabled,
        ImageHeight,
        ImageDistance,
        ImagePosition,

        Orientation,
        OrientationItemExtent,
    }
}
