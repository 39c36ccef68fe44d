/*
 * Orientation choices: None, Horizontal or Vertical.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum OrientationType
    {
        None,
        Horizontal,
        Vertical
    }
}
