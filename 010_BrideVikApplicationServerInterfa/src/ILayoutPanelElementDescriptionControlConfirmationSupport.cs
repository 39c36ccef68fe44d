/*
 * Marks an element description that carries a control confirmation description.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public interface ILayoutPanelElementDescriptionControlConfirmationSupport
    {
        ControlConfirmationDescription ControlConfirmationDescription { get; set; }
    }
}
