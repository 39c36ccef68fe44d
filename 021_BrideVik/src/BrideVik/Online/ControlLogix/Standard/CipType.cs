namespace BrideVik.Online.ControlLogix.Standard
{
  // Based on Table B-1.1 CIP Data Types
  public enum  CipType : ushort
  {
    /// <summary>
    /// Values are the CIP type codes sent on the wire, so renumbering breaks reads and writes.
    /// </summary>
    BOOL = 0xC1,
    SINT = 0xC2,
    INT = 0xC3,
    DINT = 0xC4,
    LINT = 0xC5,
    BYTE = 0xC6,
    WORD = 0xC7,
    DWORD = 0xC8,
    LWORD = 0xC9, 
    REAL = 0xCA,
    LREAL = 0xCB,
    STRING = 0xDA,
    SHORTSTRING = 0xDB, // Only STRING_20 exists for this type
    /// <summary>
    /// Not a single-byte code; this one marks a structure-based string.
    /// </summary>
    STRUCT = 0x2A0 // STRING tag type only
  }

}
