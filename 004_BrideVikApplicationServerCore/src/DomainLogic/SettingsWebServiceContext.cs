/*
 * Supplies an IWebServiceContext through the Create factory; the private constructor prevents
 * direct construction.
 */
using BrideVik.Web.ApiClient;

namespace BrideVik.ApplicationServer.Core.DomainLogic
{
public class SettingsWebServiceContext : IWebServiceContext
{
    private SettingsWebServiceContext()
    {
    }

    public static IWebServiceContext Create()
    {
        return new SettingsWebServiceContext();
    }
}
}
