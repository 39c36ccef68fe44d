/*
 * Declares an internal class whose only member is an empty parameterless constructor.
 */
namespace BrideVik._AboutBoxDialog
{
    /// <summary>
    /// UsedComponent
    /// </summary>
    class UsedComponent
    {
        public UsedComponent()
        {
        }
    }
}
