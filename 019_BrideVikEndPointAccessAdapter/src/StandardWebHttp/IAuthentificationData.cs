/*
 * Lets ApplyCustomAuthentication place the endpoint credentials into any request copy that
 * implements it.
 */
namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
{
    public interface IAuthentificationData
    {
        string EndPointUser { get; set; }
        string EndPointPassword { get; set; }
    }
}
