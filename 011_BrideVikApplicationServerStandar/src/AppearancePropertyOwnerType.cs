/*
 * Owner groups for appearance properties, with separate owners for the three color kinds.
 */
namespace BrideVik.ApplicationServer.Standard
{
    public enum AppearancePropertyOwnerType
    {
        Main,
        Border,
        Image,
        Orientation,
        Effects,

        ForegroundColor,
        BackgroundColor,
        BorderColor,
    }
}
