/*
 * Modes for an input panel: read-only, edit or new.
 */
namespace BrideVik
{
    public enum InputPanelMode
    {
        ReadOnly,
        Edit,
        New
    }
}
