/*
 * Construction and static checking of data type names. Both constructors create the lock object.
 * The one taking a config uses it instead of loading one lazily from the Initialize file name.
 * IsValidDataType and IsValidDataTypeSize check a type string with the same parsing helpers that
 * the read and write paths use.
 */
namespace TalbeTor.HmiScreen.Online.S7Access
{
    using System;
    using System.Linq;

    public sealed partial class S7PlusOnlineAccess
    {
        public S7PlusOnlineAccess()
        {
            this.m_SyncObject = new object();
        }

        public S7PlusOnlineAccess(S7ControllerConfig controllerConfig)
        {
            if (controllerConfig == null)
            {
                throw new ArgumentNullException("controllerConfig");
            }
            this.m_SyncObject = new object();
            this.m_ControllerConfig = controllerConfig;
        }

        /// <summary>
        /// Accepts a supported name in any case, STRING[n] with a numeric n, or BASE[n] with n
        /// above zero. The array's base type is not checked against SupportedDataTypes, and WSTRING
        /// forms are rejected.
        /// </summary>
        public static bool IsValidDataType(string dataType)
        {
            if (string.IsNullOrEmpty(dataType))
            {
                return false;
            }
            if (SupportedDataTypes.Contains<string>(dataType.ToUpperInvariant()))
            {
                return true;
            }
            if (dataType.StartsWith("STRING[", StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    GetIndex(dataType, false);
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
            if (IsArray(dataType))
            {
                try
                {
                    string baseType;
                    int count;
                    GetArrayInformation(dataType, out baseType, out count);
                    return (count > 0);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the type's byte size is at most 200; any exception while sizing yields false.
        /// </summary>
        public static bool IsValidDataTypeSize(string dataType)
        {
            try
            {
                return (GetLengthInBytes(dataType) <= MaxDataTypeSize);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static int MaxDataTypeSize
        {
            get { return 200; }
        }
    }
}
