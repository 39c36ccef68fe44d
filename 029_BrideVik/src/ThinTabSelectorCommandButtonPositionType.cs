/*
 * Side where a thin tab selector's command button sits: left or right.
 */
namespace BrideVik
{
    public enum ThinTabSelectorCommandButtonPositionType
    {
        Left,
        Right
    }
}
