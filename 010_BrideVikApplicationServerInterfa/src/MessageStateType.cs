/*
 * A message's state: Cleared or Active.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum MessageStateType
    {
        Cleared,
        Active
    }
}
