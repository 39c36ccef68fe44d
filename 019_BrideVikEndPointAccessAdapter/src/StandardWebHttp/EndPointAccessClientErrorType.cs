/*
 * Classifies client failures as unreachable server, unknown route, or anything else.
 */
using System.Net.Http;

namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
{
    public enum EndPointAccessClientErrorType
    {
        ServerNotReachable,
        ActionNotFound,
        GeneralError
    }
}
