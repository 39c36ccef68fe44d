/*
 * Title bar modes: subtitle, main title or view title.
 */
namespace BrideVik
{
    public enum TitleBarMode
    {
        SubTitle,
        MainTitle,
        ViewTitle
    }
}
