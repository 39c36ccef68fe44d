/*
 * Lists states of publishing the server identity; NotPublished is the zero value, distinct from
 * PublishNotRequired, which marks publishing as unnecessary.
 */
namespace BrideVik.ApplicationServer.Configuration.Interfaces
{
    public enum ServerIdentityPublisherState
    {
        NotPublished,
        Publishing,
        NoInternet,
        ServerAddressInfoIncomplete,
        LoginRequired,
        Published,
        PublishNotRequired
    }
}
