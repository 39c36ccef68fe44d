/*
 * Chooses between symbolic and register-based addressing of online values.
 */
namespace TalbeTor.HmiScreen.Online.Communication
{
    public enum AddressingMode
    {
        Symbolic = 0,
        Register = 1
    }
}
