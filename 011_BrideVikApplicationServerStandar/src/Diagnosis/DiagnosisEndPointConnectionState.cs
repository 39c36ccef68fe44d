/*
 * End point connection state as shown in diagnosis; None is zero.
 */
namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
    public enum DiagnosisEndPointConnectionState
    {
        None = 0,
        Connecting,
        Connected,
        ConnectionError,
    }
}
