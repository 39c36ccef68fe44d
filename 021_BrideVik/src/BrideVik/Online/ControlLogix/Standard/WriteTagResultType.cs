/*
 * Outcome codes for writing one tag's value.
 */
namespace BrideVik.Online.ControlLogix.Standard
{
  public enum WriteTagResultType
  {
    Succeeded = 0,
    TagMissing = 1,
    InvalidType = 2,
    NotConnected = 3,
    UnknownError = 4
  }
}
