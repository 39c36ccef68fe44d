/*
 * Input mode of a control element, with a single value, Default.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum ControlElementInputMode
    {
        Default
    }
}
