/*
 * Marks an element description that carries an input lock behavior description.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public interface ILayoutPanelElementDescriptionInputLockBehaviorSupport
    {
        InputLockBehaviorDescription InputLockBehaviorDescription { get; set; }
    }
}
