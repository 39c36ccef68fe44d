/*
 * Holds an empty sealed type with only a parameterless constructor.
 */
namespace TalbeTor.HmiScreen.Online.Communication
{
    public sealed class WString
    {
        public WString()
        {
        }
    }
}
