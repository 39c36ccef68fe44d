/*
 * Lock mode of control buttons; AllButtonsAlwaysLocked is the zero default.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    public enum ControlInputLockMode
    {
        AllButtonsAlwaysLocked,
        CanBeUnlockedAfterLockingButtonPressed
    }
}
