using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.ApplicationServer.UI.UserControls
{
    /// <summary>
    /// How OnlineStatusIcon draws a connection state (a coloured dot or an icon).
    /// </summary>
    public interface IOnlineStatusDisplay
    {
        void UpdateCurrentStatus(DiagnosisEndPointConnectionState? currentStatus);
    }
}
