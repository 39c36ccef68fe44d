/*
 * Font style and item appearance enumerations from an older data layout. Each member's number
 * follows its position, so ViewLinkSelected, which comes last, is 10.
 */
namespace BrideVik.ApplicationServer.Standard.AppUpgraders.Upgrade_1_27
{
    /// <summary>
    /// BrideVik 1.27.0
    /// </summary>
    public enum OldFontStyleType
    {
        Normal,
        Bold,
        Italic,
    }

    /// <summary>
    /// BrideVik 1.27.0
    /// </summary>
    public enum OldItemAppearanceType
    {
        View,
        ViewTitle,
        ViewLink,

        Text,
        HeaderText,

        ButtonDefault,
        ButtonPressed,

        Entry,

        Panel,
        Border,
        ViewLinkSelected,
    }
}
