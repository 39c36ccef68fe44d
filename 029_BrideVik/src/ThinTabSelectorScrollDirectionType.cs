/*
 * Direction a thin tab selector scrolls: left or right.
 */
namespace BrideVik
{
    public enum ThinTabSelectorScrollDirectionType
    {
        Left,
        Right
    }
}
