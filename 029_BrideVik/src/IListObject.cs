/*
 * Gives a list item its ListObjectType: normal, always on top or always on bottom.
 */
namespace BrideVik
{
    public interface IListObject
    {
        ListObjectType ListObjectType { get; }
    }
}
