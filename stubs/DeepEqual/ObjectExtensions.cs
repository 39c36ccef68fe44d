// Stand-in for DeepEqual's DeepEqual.Syntax.ObjectExtensions: IsDeepEqual compares two object graphs
// member by member through CompareNETObjects.
using KellermanSoftware.CompareNetObjects;

namespace DeepEqual.Syntax
{
    public static class ObjectExtensions
    {
        public static bool IsDeepEqual(this object actual, object expected)
        {
            return new CompareLogic().Compare(expected, actual).AreEqual;
        }
    }
}
