/*
 * Section icon kinds: none, info, strong info or warning.
 */
namespace BrideVik
{
    public enum SectionInfoIconType
    {
        None,
        Info,
        StrongInfo,
        Warning,
    }
}
