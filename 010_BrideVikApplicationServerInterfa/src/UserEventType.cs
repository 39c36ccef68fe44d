/*
 * User events: pressed, released, left click, right click, key press.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum UserEventType
    {
        Pressed,
        Released,
        LeftClick,
        RightClick,
        KeyPress
    }
}
