/*
 * Parses ZalroVio address strings into memory area, data block number, register, optional bit and
 * data type name, and supplies short user texts in German or English. GetAddressDetails is used
 * both to validate addresses and to build online values. GetLanguageText chooses the language from
 * the prefix of a language id and falls back to English.
 */
using S7.Net;
using System;
using System.Globalization;
using System.Runtime.Remoting;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.ZalroVio
{
    /// <summary>
    /// Helper functions for S7 adapters.
    /// </summary>
    public static class S7Utilities
    {
        /// <summary>
        /// Keys for the user texts; any value without its own case in GetLanguageText comes back as
        /// its enum name.
        /// </summary>
        internal enum TextType
        {
            MissingAddress,
            WrongFormat,
            DataTypeTooLarge,
            Cpu,
            RackNumber,
            SlotNumber,
            TimeoutInMilliseconds
        }

        internal enum Language
        {
            German,
            English
        }

        /// <summary>
        /// Tries to extract the address details from the address string.
        /// </summary>
        public static bool GetAddressDetails(string address, out string type, out DataType dataType, out int dbIndex, out int register, out int? bit)
        {
            // Every out value gets a default first, but later steps set them one by one, so a
            // false result can leave some already filled. Callers must check the return value
            // before using any of them.
            type = null;
            dataType = DataType.Memory;
            dbIndex = 0;
            register = 0;
            bit = null;

            if (string.IsNullOrEmpty(address))
            {
                return false;
            }

            // Spaces are removed and letters uppercased first, so " db100 : 23 : dint " is read as
            // "DB100:23:DINT".
            address = address.Replace(" ", "").ToUpperInvariant();
            string[] parts = address.Split(new char[] { ':' });

            // Exactly three colon-separated parts are needed; "DB100:23" or "DB100:23:INT:X" is
            // rejected.
            if (parts.Length != 3)
            {
                return false;
            }

            try
            {
                if (parts[0].StartsWith("DB"))
                {
                    // "DB100" gives 100; "DB" or "DBX" makes Convert.ToInt32 throw, the catch
                    // below turns that into false, and a negative number such as "DB-1" is
                    // accepted.
                    dbIndex = Convert.ToInt32(parts[0].Substring(2));
                    dataType = DataType.DataBlock;
                }
                else if (parts[0] == "I")
                {
                    dataType = DataType.Input;
                }
                else if (parts[0] == "O")
                {
                    dataType = DataType.Output;
                }
                else if (parts[0] == "M")
                {
                    dataType = DataType.Memory;
                }
                else
                {
                    // Areas other than DB, I, O and M throw here and are caught below, which turns
                    // them into a false result.
                    throw new NotSupportedException("part[0] = " + parts[0]);
                }

                if (!TalbeTor.HmiScreen.Online.S7Access.S7PlusOnlineAccess.IsValidDataType(parts[2]))
                {
                    throw new NotSupportedException("Invalid datatype");
                }
                type = parts[2];

                // "0.1" gives register 0 and bit 1; any dot parts after the second are ignored.
                string[] registerParts = parts[1].Split(new char[] { '.' });
                if (!int.TryParse(registerParts[0], NumberStyles.Any, CultureInfo.InvariantCulture, out register))
                {
                    return false;
                }

                if (registerParts.Length > 1)
                {
                    if (!int.TryParse(registerParts[1], NumberStyles.Any, CultureInfo.InvariantCulture, out int bitTmp))
                    {
                        return false;
                    }
                    bit = bitTmp;
                }
                else
                {
                    // A BOOL with no bit given addresses bit 0, so "M:5:BOOL" means M 5.0; other
                    // types keep a null bit.
                    if (string.Equals(type, "BOOL", StringComparison.InvariantCultureIgnoreCase))
                    {
                        bit = 0;
                    }
                }

                return true;
            }
            catch (Exception)
            {
            }

            // Reached only when one of the parsing steps above threw an exception.
            return false;
        }

        /// <summary>
        /// German texts are returned only for German language ids, and every other id gets English.
        /// "CPU" and "Timeout [ms]" are the same in both languages.
        /// </summary>
        internal static string GetLanguageText(string languageId, TextType textType)
        {
            var language = GetLanguage(languageId);

            switch (textType)
            {
                case TextType.MissingAddress:
                    if (language == Language.German)
                    {
                        return "Adresse fehlt";
                    }
                    else
                    {
                        return "Missing address";
                    }
                case TextType.WrongFormat:
                    if (language == Language.German)
                    {
                        return "Falsches Format. Adresseaufbau: <Typ>:<Adresse>:<Datentyp>, z. B. DB100:23:DINT, I:0.1:BOOL, M:23:DINT";
                    }
                    else
                    {
                        return "Wrong format. Must be in format <Type>:<Address>:<DataType>, e g. DB100:23:DINT, I:0.1:BOOL, M:23:DINT";
                    }
                case TextType.DataTypeTooLarge:
                    if (language == Language.German)
                    {
                        return "Der Datentyp ist zu gross. Die maximale Grösse beträgt 200 Byte.";
                    }
                    else
                    {
                        return "The datatype size is too large. Maximum size is 200 bytes.";
                    }
                case TextType.Cpu:
                    return "CPU";
                case TextType.RackNumber:
                    if (language == Language.German)
                    {
                        return "Rack-Nummer";
                    }
                    else
                    {
                        return "Rack no.";
                    }
                case TextType.SlotNumber:
                    if (language == Language.German)
                    {
                        return "Slot-Nummer";
                    }
                    else
                    {
                        return "Slot no.";
                    }
                case TextType.TimeoutInMilliseconds:
                    return "Timeout [ms]";
            }

            return textType.ToString();
        }

        /// <summary>
        /// Ids shorter than two characters are English, and any id starting with "de" in any case,
        /// such as "DE-CH", is German.
        /// </summary>
        private static Language GetLanguage(string languageId)
        {
            if (string.IsNullOrEmpty(languageId) || languageId.Length < 2)
            {
                return Language.English;
            }

            if (languageId.StartsWith("de", StringComparison.InvariantCultureIgnoreCase))
            {
                return Language.German;
            }

            return Language.English;
        }
    }
}
