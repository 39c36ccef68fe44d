/*
 * Marks a description that holds an array of layout elements.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public interface ILayoutElementsContainerDescription
    {
        ILayoutPanelElementDescription[] LayoutElements { get; set; }
    }
}
