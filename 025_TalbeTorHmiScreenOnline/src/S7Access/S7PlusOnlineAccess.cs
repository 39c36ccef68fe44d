/*
 * Declares the driver's interfaces and the two nested types used for grouping. OnlineValueGroupId
 * is the dictionary key combining data block number and S7 region type, so values share a request
 * only when both match. SpecificOnlineValueGroup holds one request's values. It computes the byte
 * range to read from the first value's address to the furthest end byte among its values.
 */
namespace TalbeTor.HmiScreen.Online.S7Access
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    public sealed partial class S7PlusOnlineAccess : TalbeTor.HmiScreen.Online.Communication.IOnlineAccessDriver, TalbeTor.HmiScreen.Online.Communication.IOnlineAccess, TalbeTor.HmiScreen.Online.Communication.IMultiDriverInstancesSupport, TalbeTor.HmiScreen.Online.Communication.IOnlineAccessTimeoutSupport, IServiceProvider, IDisposable
    {
        public struct OnlineValueGroupId
        {
            private readonly int m_DataBlock;
            private readonly S7.Net.DataType m_DataType;

            public OnlineValueGroupId(int db, S7.Net.DataType dataType)
            {
                this.m_DataBlock = db;
                this.m_DataType = dataType;
            }

            public override bool Equals(object obj)
            {
                if (obj is TalbeTor.HmiScreen.Online.S7Access.S7PlusOnlineAccess.OnlineValueGroupId)
                {
                    TalbeTor.HmiScreen.Online.S7Access.S7PlusOnlineAccess.OnlineValueGroupId id = (TalbeTor.HmiScreen.Online.S7Access.S7PlusOnlineAccess.OnlineValueGroupId) obj;
                    if ((this.m_DataBlock == id.m_DataBlock) && (this.m_DataType == id.m_DataType))
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Sums the block number and the region code. Different pairs can collide, and Equals
            /// tells them apart.
            /// </summary>
            public override int GetHashCode()
            {
                return (this.m_DataBlock + ((int) this.m_DataType));
            }
        }

        private class SpecificOnlineValueGroup
        {
            internal int DataBlock { get; private set; }

            internal S7.Net.DataType DataType { get; private set; }

            internal List<TalbeTor.HmiScreen.Online.Communication.IOnlineValue> OnlineValues { get; private set; }

            /// <summary>
            /// Starts from the first value, so offsets computed later assume no value in the list
            /// starts before it. A group holding a single string starts past its max-length header
            /// (1 byte, or 2 for WSTRING), so only the current length and characters are read.
            /// </summary>
            internal int GetFirstRegister()
            {
                TalbeTor.HmiScreen.Online.Communication.IOnlineValue firstValue = this.OnlineValues[0];
                int startAddress = this.OnlineValues.First<TalbeTor.HmiScreen.Online.Communication.IOnlineValue>().Description.StartAddress;
                if (TalbeTor.HmiScreen.Online.S7Access.S7PlusOnlineAccess.IsStringDataType(firstValue.Description.DataType) && (this.OnlineValues.Count == 1))
                {
                    if (firstValue.Description.DataType.StartsWith("W", StringComparison.InvariantCultureIgnoreCase))
                    {
                        startAddress += 2;
                    }
                    else
                    {
                        startAddress++;
                    }
                }
                return startAddress;
            }

            private int GetLastRegister()
            {
                return GetLastRegister(this.OnlineValues);
            }

            /// <summary>
            /// Inclusive span. For example, a lone STRING[10] at 20 has first register 21 and last
            /// register 31, giving 11 bytes: the current length and ten characters.
            /// </summary>
            internal int GetRegisterCount()
            {
                return ((this.GetLastRegister() - this.GetFirstRegister()) + 1);
            }

            /// <summary>
            /// Furthest last byte across all values, never below the first value's start address.
            /// </summary>
            private static int GetLastRegister(List<TalbeTor.HmiScreen.Online.Communication.IOnlineValue> onlineValues)
            {
                int lastRegister = onlineValues.First<TalbeTor.HmiScreen.Online.Communication.IOnlineValue>().Description.StartAddress;
                foreach (TalbeTor.HmiScreen.Online.Communication.IOnlineValue value in onlineValues)
                {
                    int lastByteAddress = (value.Description.StartAddress + TalbeTor.HmiScreen.Online.S7Access.S7PlusOnlineAccess.GetLengthInBytes(value.Description.DataType)) - 1;
                    if (lastByteAddress > lastRegister)
                    {
                        lastRegister = lastByteAddress;
                    }
                }
                return lastRegister;
            }

            internal SpecificOnlineValueGroup(int db, S7.Net.DataType dataType)
            {
                this.DataBlock = db;
                this.OnlineValues = new List<TalbeTor.HmiScreen.Online.Communication.IOnlineValue>();
                this.DataType = dataType;
            }

            internal SpecificOnlineValueGroup(int db, S7.Net.DataType dataType, List<TalbeTor.HmiScreen.Online.Communication.IOnlineValue> values)
            {
                this.DataBlock = db;
                this.OnlineValues = values;
                this.DataType = dataType;
            }
        }
    }
}
