/*
 * Holds an array tag's name and element count, both set once in the constructor and read-only
 * afterward.
 */
namespace BrideVik.Online.ControlLogix.Standard
{
    public class TagArrayInformation
    {
        public string ArrayName { get; private set; }
        public int Count { get; private set; }

        public TagArrayInformation(string arrayName, int count)
        {
            ArrayName = arrayName;
            Count = count;
        }
    }
}
