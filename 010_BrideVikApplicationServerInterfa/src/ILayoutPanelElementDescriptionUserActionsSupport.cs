/*
 * Marks an element description that carries user event actions.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public interface ILayoutPanelElementDescriptionUserActionsSupport
    {
        UserEventActionDescription[] UserEventActions { get; set; }
    }
}
