/*
 * Time value kinds: Absolute or Relative.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum TimeValueType
    {
        Absolute,
        Relative
    }
}
