/*
 * Marks a layout container that holds screen group containers.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public interface IScreenGroupAwareLayoutContainerDescription
    {
        ScreenGroupContainerDescription[] ScreenGroupContainers { get; set; }
    }
}
