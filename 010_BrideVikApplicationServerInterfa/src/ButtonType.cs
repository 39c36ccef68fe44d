/*
 * Kind of a button: Normal, the zero default, or Hoist.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum ButtonType
    {
        Normal,
        Hoist
    }
}
