/*
 * The three states a diagram unit or connection can show.
 */
namespace BrideVik.ApplicationServer.UI.CommunicationPartners
{
    public enum CommunicationStateType
    {
        Up,
        Down,
        Error
    }
}
