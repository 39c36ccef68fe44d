/*
 * Min/max kind of a control element, with a single value, Fixed.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum ControlElementMinMaxType
    {
        Fixed
    }
}
