/*
 * Contract for drivers that take one string parameter through Initialize.
 */
namespace TalbeTor.HmiScreen.Online.Communication
{
    public interface IMultiDriverInstancesSupport
    {
        void Initialize(string param);
    }
}
