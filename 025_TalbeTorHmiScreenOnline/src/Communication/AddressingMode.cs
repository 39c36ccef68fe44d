/*
 * Defines two addressing modes, symbolic and register, for online access.
 */
namespace TalbeTor.HmiScreen.Online.Communication
{
    public enum AddressingMode
    {
        Symbolic,
        Register
    }
}
