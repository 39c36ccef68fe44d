/*
 * Where a list object is placed: normally, always on top or always at the bottom.
 */
namespace BrideVik
{
    public enum ListObjectType
    {
        Normal,
        AlwaysOnTop,
        AlwaysOnBottom
    }
}
