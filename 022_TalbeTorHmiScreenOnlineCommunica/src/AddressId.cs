using System;
using System.Globalization;

namespace TalbeTor.HmiScreen.Online.Communication
{
	/// <summary>
	/// An address is either a register number with an optional bit, or a symbol name; the mode is
	/// derived from whether a name is set, never stored separately.
	/// </summary>
	public class AddressId
	{
		private readonly int? m_Bit;
		private readonly string m_Name;
		private readonly int m_Register;

		/// <summary>
		/// Constructor for register based AddressId
		/// </summary>
		/// <param name="register"></param>
		/// <param name="bit"></param>
		public AddressId ( int register, int? bit = null )
		{
			m_Register = register;
			m_Bit = bit;
		}

		/// <summary>
		/// Constructor for symbolic AddressId
		/// </summary>
		/// <param name="symbol"></param>
		public AddressId ( string symbol )
		{
			if ( symbol == null )
			{
				throw new ArgumentNullException ( nameof ( symbol ) );
			}
			// A non-null but empty symbol still yields register addressing, because AddressingMode
			// tests IsNullOrEmpty.
			m_Name = symbol;
		}

		/// <summary>
		/// Returns the register.
		/// </summary>
		public int Register
		{
			get
			{
				if ( !IsRegisterAddressing )
				{
					throw new NotSupportedException ();
				}
				// Symbolic instances keep register 0 here, so this guard prevents reading a
				// meaningless register.
				return m_Register;
			}
		}

		/// <summary>
		/// Returns the symbol.
		/// </summary>
		public string Name
		{
			get
			{
				if ( !IsSymbolicAddressing )
				{
					throw new NotSupportedException ();
				}
				return m_Name;
			}
		}

		/// <summary>
		/// Returns the AddressingMode (Symbolic or Register).
		/// </summary>
		public AddressingMode AddressingMode => string.IsNullOrEmpty ( m_Name ) ? AddressingMode.Register : AddressingMode.Symbolic;

		/// <summary>
		/// Checks whether adressing a bit.
		/// </summary>
		public bool IsBit => m_Bit.HasValue;

		/// <summary>
		/// Checks whether symbolic addressing is used.
		/// </summary>
		public bool IsSymbolicAddressing => AddressingMode == AddressingMode.Symbolic;

		/// <summary>
		/// Checks whether register addressing is used.
		/// </summary>
		public bool IsRegisterAddressing => AddressingMode == AddressingMode.Register;

		/// <summary>
		/// Returns the bit address.
		/// </summary>
		public int Bit
		{
			get
			{
				if ( !m_Bit.HasValue )
				{
					throw new NotSupportedException ( "Not a bit field" );
				}
				return m_Bit.Value;
			}
		}

		public override string ToString ()
		{
			if ( IsSymbolicAddressing )
			{
				return m_Name;
			}
			if ( IsBit )
			{
				// Bit addresses print as "register.bit", for example register 40 bit 3 gives
				// "40.3", using invariant digits regardless of culture.
				return $"{m_Register.ToString ( CultureInfo.InvariantCulture )}.{m_Bit.Value.ToString ( CultureInfo.InvariantCulture )}";
			}
			else
			{
				return m_Register.ToString ( CultureInfo.InvariantCulture );
			}
		}
	}
}
