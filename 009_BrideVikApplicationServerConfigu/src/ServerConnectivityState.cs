/*
 * Lists connectivity states of the server; Searching is first, so a default-initialized value
 * reports a search in progress.
 */
namespace BrideVik.ApplicationServer.Configuration.Interfaces
{
    public enum ServerConnectivityState
    {
        Searching,
        ConnectedToInternet,
        DisconnectedFromInternet,
        InternetConnectionNotRequired,
        NetworkAdapterNotActive
    }
}
