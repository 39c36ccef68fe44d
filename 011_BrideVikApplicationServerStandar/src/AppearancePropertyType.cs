/*
 * Identifies each appearance property by its position, in blocks for border and layout, font,
 * image, orientation, effects and restricted input, and the per-group appearance modes.
 */
namespace BrideVik.ApplicationServer.Standard
{
    public enum AppearancePropertyType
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
        FontFamily,

        ImageWidth,
        IsAutoImageWidthEnabled,
        ImageHeight,
        ImageDistance,
        ImagePosition,

        Orientation,
        OrientationItemExtent,

        Transparency,
        DisabledTransparencyOverride,
        Shadow,
        RestrictedInputMode,
        RestrictedInputHatchingColor,

        BorderStyleAppearanceMode,
        MarginAppearanceMode,
        ImageAppearanceMode,
        ImagePositionAppearanceMode,
        OrientationAppearanceMode,
    }
}
