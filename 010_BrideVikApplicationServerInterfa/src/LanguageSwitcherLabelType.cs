/*
 * Label choices for a language switcher; only Default exists.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum LanguageSwitcherLabelType
    {
        Default
    }
}
