namespace BrideVik.Web.ApiClient
{
    /// <summary>
    /// Marker for the context in which the web service clients are used (the caller's identity towards the portal).
    /// </summary>
    public interface IWebServiceContext
    {
    }
}
