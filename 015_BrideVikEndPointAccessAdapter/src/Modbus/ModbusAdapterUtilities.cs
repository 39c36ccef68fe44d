/*
 * Splits a data point address of the form area:register[.bit]:type into its data area kind,
 * register number, optional bit and data type string. Every failure, whether a wrong part count,
 * an unknown area letter, an invalid type or an unparseable number, comes back as false instead of
 * an exception.
 */
using System;
using System.Globalization;
using System.Linq;
using BrideVik.Online.Modbus.Standard;

namespace BrideVik.EndPointAccessAdapter.Modbus
{
    // H:80.1:INT
    public static class ModbusAdapterUtilities
    {
        public static bool GetAddressDetails(String address, out DataAreaType areaType, out int register, out int? bit, out String type)
        {
            // All outputs are set first, so they hold defined values when false is returned early.
            type = null;
            areaType = DataAreaType.HoldingRegister;
            register = 0;
            bit = null;

            if (String.IsNullOrEmpty(address))        return false;

            // Spaces are removed and letters are uppercased, so "h : 80.1 : int" parses the same
            // as "H:80.1:INT".
            address = address.Replace(" ", "").ToUpperInvariant();

            String[] parts = address.Split(':');

            if (parts.Length != 3)            return false;

            try
            {
                if        (parts[0] == "H") {                areaType = DataAreaType.HoldingRegister;
                } else if (parts[0] == "C") {                areaType = DataAreaType.Coil;
                } else if (parts[0] == "I") {                areaType = DataAreaType.InputRegister;
                } else if (parts[0] == "D") {                areaType = DataAreaType.DiscretInput;
                } else {
                    throw new NotSupportedException("part[0] = " + parts[0]);
                } if (!(ModbusOnlineAccess.IsValidDataType(parts[2])))
                    throw new NotSupportedException("Invalid datatype");
                
                // The type is assigned before the register is parsed, so it can be non-null even
                // when false is returned.
                type = parts[2];

                // The middle part is split on '.' before parsing, so "80.1" gives register 80 and
                // bit 1. Without a dot, bit stays null.
                string[] bits = parts[1].Split('.');
                if (!int.TryParse(bits[0], NumberStyles.Any, CultureInfo.InvariantCulture, out register))
                    return false;

                if (bits.Length > 1)
                {
                    int bitTemp;
                    if (!int.TryParse(bits[1], NumberStyles.Any, CultureInfo.InvariantCulture, out bitTemp))
                        return false;
                    bit = bitTemp;
                }

                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }
    }
}
