/*
 * Exposes one shared, eagerly created context instance through a static property.
 */
namespace BrideVik.Web.ApiClient
{
    public class DefaultWebServiceContext : IWebServiceContext
    {
        public static IWebServiceContext Instance => m_Instance;

        private static DefaultWebServiceContext m_Instance = new DefaultWebServiceContext();
    }
}
