/*
 * Tells whether tags are addressed by symbol name or by register.
 */
namespace TalbeTor.HmiScreen.Online.Communication
{
    public enum AddressingMode
    {
        Symbolic = 0,
        Register = 1
    }
}
