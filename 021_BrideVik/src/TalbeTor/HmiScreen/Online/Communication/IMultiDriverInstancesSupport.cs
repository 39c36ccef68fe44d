/*
 * Lets a driver receive a configuration string when an instance is initialized.
 */
namespace TalbeTor.HmiScreen.Online.Communication
{
    public interface IMultiDriverInstancesSupport
    {
        void Initialize(string param);
    }
}
