/*
 * Kind of input a control element takes; Numeric is the zero default.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum ControlElementInputType
    {
        Numeric,
        Text,
        DateTime,
        Duration,
        TimerValue,
        EnumValue,
        SimpleSlider
    }
}
