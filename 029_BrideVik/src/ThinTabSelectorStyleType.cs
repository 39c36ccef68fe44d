/*
 * Visual styles for a thin tab selector: bottom line or block.
 */
namespace BrideVik
{
    public enum ThinTabSelectorStyleType
    {
        BottomLineStyle,
        BlockSyle
    }
}
