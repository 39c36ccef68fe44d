/*
 * Outcome codes for reading one tag's value.
 */
namespace BrideVik.Online.ControlLogix.Standard
{
    public enum TagValueResultType
  {
    Succeeded = 0,
    NotConnected = 1,
    TagMissing = 2,
    TypeUnknown = 3,
    Error = 4
  }
}
