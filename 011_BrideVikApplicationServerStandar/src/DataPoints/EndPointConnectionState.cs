/*
 * Connection lifecycle states of an end point adapter.
 */
namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    public enum EndPointConnectionState
    {
        None,
        InitialConnecting,
        ConnectionError,
        ConnectionEstablished
    }
}
