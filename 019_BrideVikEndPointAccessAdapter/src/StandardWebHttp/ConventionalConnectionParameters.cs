/*
 * Enumerations for the adapter's settings: authentication kind, conventional access kind,
 * operation mode, protocol, read mode and write method. The code shown here checks
 * AuthenticationType Basic and Custom, and OperationMode Custom.
 */
namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
{
    public enum AuthenticationType
    {
        None,
        Basic,
        Custom,
    }

    public enum ConventionalAccessType
    {
        CollectiveRead,
        DataPointUrl,
    }

    public enum OperationMode
    {
        Conventional,
        Custom,
    }

    public enum ProtocolType
    {
        Http,
        Https
    }

    public enum ReadMode
    {
        Simple,
        DataTable,
    }

    public enum WriteRequestMethodType
    {
        Put,
        Post,
    }
}
