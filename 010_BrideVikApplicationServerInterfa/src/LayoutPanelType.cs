/*
 * Layout panel kinds: grid, flow, absolute, or single column.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum LayoutPanelType
    {
        GridLayout,
        FlowLayout,
        AbsoluteLayout,
        SingleColumn
    }
}
