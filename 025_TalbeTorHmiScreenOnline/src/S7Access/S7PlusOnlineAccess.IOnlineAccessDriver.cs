/*
 * Reads and writes PLC memory through an S7.Net Plc client. Connect builds the client from an
 * S7ControllerConfig, which is passed to the constructor or loaded lazily from the file name given
 * to Initialize, and reports state changes through UpdateIsConnected and IsConnectedChanged.
 * GetValues and SetValues share one pipeline. Values are ordered, grouped by data block and memory
 * region, split into adjacent runs (writes only), and then cut into chunks that span at most 50
 * bytes. A read fetches one byte range per chunk and decodes each value from big-endian bytes. A
 * write sends each value at its own address, and a lone BOOL bit is written by reading its byte,
 * changing the bit and writing the byte back. Connection and transfer work runs under
 * m_SyncObject.
 */
namespace TalbeTor.HmiScreen.Online.S7Access
{
    using S7.Net;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using TalbeTor.HmiScreen.Online.Communication;

    public sealed partial class S7PlusOnlineAccess
    {
        /// <summary>
        /// Comes from the constructor, or is loaded on the first Connect or GetService call. It
        /// supplies the address, rack, slot, timeout, default data block and default region.
        /// </summary>
        private S7ControllerConfig m_ControllerConfig;
        /// <summary>
        /// Driver-level connection flag. It is assigned only in UpdateIsConnected, so
        /// IsConnectedChanged fires on each change. It can disagree with m_Plc.IsConnected, which
        /// GetValues and SetValues check separately.
        /// </summary>
        private volatile bool m_IsConnected;
        /// <summary>
        /// Monitor locks are re-entrant, so Connect, Dispose and
        /// TryReconnectIfTcpClientDisconnected can call Disconnect or Connect while already holding
        /// this lock.
        /// </summary>
        private readonly object m_SyncObject;
        /// <summary>
        /// Copied from the config on each Connect and used when a value has no "db" custom
        /// parameter. It stays 0 until the first Connect.
        /// </summary>
        private int m_DefaultDataBlock;
        /// <summary>
        /// Set by Initialize and passed to S7ControllerConfig only when a config has to be created
        /// lazily.
        /// </summary>
        private string m_CustomConfigFileName;
        /// <summary>
        /// Upper-case names that IsValidDataType accepts directly and that the
        /// IOnlineAccessDescription advertises. STRING[n] forms and arrays are validated
        /// separately.
        /// </summary>
        public static readonly string[] SupportedDataTypes;

        static S7PlusOnlineAccess()
        {
            string[] strArray = new string[15];
            strArray[0] = "BOOL";
            strArray[1] = "BYTE";
            strArray[2] = "WORD";
            strArray[3] = "DWORD";
            strArray[4] = "SINT";
            strArray[5] = "INT";
            strArray[6] = "DINT";
            strArray[7] = "LINT";
            strArray[8] = "USINT";
            strArray[9] = "UINT";
            strArray[10] = "UDINT";
            strArray[11] = "ULINT";
            strArray[12] = "REAL";
            strArray[13] = "LREAL";
            strArray[14] = "STRING";
            SupportedDataTypes = strArray;
        }

        /// <summary>
        /// Closes an open connection. A failing Close is not reported because Disconnect's result
        /// is dropped here.
        /// </summary>
        public void Dispose()
        {
            lock (this.m_SyncObject)
            {
                if (this.m_IsConnected)
                {
                    this.Disconnect();
                }
            }
        }

        /// <summary>
        /// Replaces any existing connection with a new client. An open connection is closed first
        /// and the config is loaded if needed. The configured timeout sets the client's read and
        /// write timeouts and also limits the open attempt. When the attempt ends unconnected, a
        /// failed result is returned and the flag is not set to true.
        /// </summary>
        public OnlineOperationResult Connect()
        {
            lock (this.m_SyncObject)
            {
                if (this.m_IsConnected)
                {
                    this.Disconnect();
                }
                if (this.m_ControllerConfig == null)
                {
                    this.m_ControllerConfig = new S7ControllerConfig(this.m_CustomConfigFileName);
                }
                // Copied here so that GetDataBlock can fall back to the default without reading
                // the config.
                this.m_DefaultDataBlock = this.m_ControllerConfig.DefaultDataBlock;
                try
                {
                    // Rack and slot are narrowed to short because the S7.Net constructor takes
                    // them that way.
                    this.m_Plc = new S7.Net.Plc(this.m_ControllerConfig.PlcType, this.m_ControllerConfig.IPAddress, (short)this.m_ControllerConfig.RackNumber, (short)this.m_ControllerConfig.SlotNumber);
                    this.m_Plc.ReadTimeout = this.m_ControllerConfig.TimeoutInMilliseconds;
                    this.m_Plc.WriteTimeout = this.m_ControllerConfig.TimeoutInMilliseconds;
                    using (AwaitWithoutSynchronizationContextHelper helper = new AwaitWithoutSynchronizationContextHelper())
                    {
                        // The token cancels the open after the configured timeout, and the wait is
                        // allowed 100 ms more. This lets IsCancellationRequested tell a timeout
                        // apart from other failures. For example, with 10000 ms the token fires at
                        // 10000 ms and the wait limit is 10100 ms.
                        using (CancellationTokenSource source = new CancellationTokenSource(this.m_ControllerConfig.TimeoutInMilliseconds))
                        {
                            Task task = this.m_Plc.OpenAsync(source.Token);
                            helper.Await(task, this.m_ControllerConfig.TimeoutInMilliseconds + 100);
                            // Success is judged by the client's own IsConnected, not by the
                            // outcome of the task.
                            if (!this.m_Plc.IsConnected)
                            {
                                if (source.IsCancellationRequested)
                                {
                                    return new OnlineOperationResult("Timeout reached. Could not connect within specified time.", 0);
                                }
                                return new OnlineOperationResult("Failed to connect.", 0);
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Any exception from creating or opening the client is traced and returned as
                    // a failed result, with the flag cleared.
                    this.TracePlcException(exception, "Connect", 379);
                    this.UpdateIsConnected(false);
                    return new OnlineOperationResult(exception.Message, 0);
                }
                this.UpdateIsConnected(true);
            }
            return OnlineOperationResult.Succeeded;
        }

        /// <summary>
        /// Closes the client when the flag says connected, then drops the client and clears the
        /// flag. If Close throws, its message is returned before m_Plc is cleared or the flag
        /// changes.
        /// </summary>
        public OnlineOperationResult Disconnect()
        {
            lock (this.m_SyncObject)
            {
                if (this.m_IsConnected)
                {
                    try
                    {
                        Trace.WriteLine("S7PlusOnlineAccess.Disconnect: Before m_Plc.Close");
                        this.m_Plc.Close();
                    }
                    catch (Exception exception)
                    {
                        return new OnlineOperationResult(exception.Message, 0);
                    }
                }
                this.m_Plc = null;
            }
            // Also reached when the driver was not connected; UpdateIsConnected then raises no
            // event because the flag is already false.
            this.UpdateIsConnected(false);
            return OnlineOperationResult.Succeeded;
        }

        public bool IsConnected
        {
            get { return this.m_IsConnected; }
        }

        /// <summary>
        /// Falls back to 10000 ms until a config exists, that is, before the first Connect or
        /// GetService call when the parameterless constructor was used.
        /// </summary>
        public int TimeoutInMilliseconds
        {
            get
            {
                if (this.m_ControllerConfig != null)
                {
                    return this.m_ControllerConfig.TimeoutInMilliseconds;
                }
                return 10000;
            }
        }

        public event EventHandler IsConnectedChanged;

        /// <summary>
        /// Fills each value's ExtendedValue in place, and a failed read leaves it null. A failed
        /// group does not fail the call; only a lost connection before or after the read does. Null
        /// or empty input succeeds without contacting the PLC, but only after both connection
        /// checks pass.
        /// </summary>
        public OnlineOperationResult GetValues(IEnumerable<TalbeTor.HmiScreen.Online.Communication.IOnlineValue> values)
        {
            if (!this.IsConnected)
            {
                Trace.WriteLine("S7PlusOnlineAccess.GetValues: IsConnected = false");
                return new OnlineOperationResult("Adapter no longer connected", 0);
            }
            // The driver flag can still be true after the socket has dropped, so this check syncs
            // the flag and notifies listeners.
            if (!this.m_Plc.IsConnected)
            {
                Trace.WriteLine("S7PlusOnlineAccess.GetValues: m_Plc.IsConnected = false");
                this.UpdateIsConnected(false);
                return new OnlineOperationResult("Socket no longer connected", 0);
            }
            if (values == null)
            {
                return OnlineOperationResult.Succeeded;
            }
            if (!values.Any<TalbeTor.HmiScreen.Online.Communication.IOnlineValue>())
            {
                return OnlineOperationResult.Succeeded;
            }
            lock (this.m_SyncObject)
            {
                // Materialized because the sequence is enumerated once for grouping and again for
                // verbose tracing.
                values = OnlineUtilities.GetOrderedOnlineValues(values).ToArray<TalbeTor.HmiScreen.Online.Communication.IOnlineValue>();
                IEnumerable<SpecificOnlineValueGroup> groups = this.GetGroupsByDataBlockAndDataType(values).ToArray<SpecificOnlineValueGroup>();
                foreach (SpecificOnlineValueGroup group in this.SplitGroupsBySize(groups))
                {
                    // A failing group falls back to per-value reads inside ReadOnlineValueGroup.
                    // Its return value is ignored here, and failed values show up as null.
                    this.ReadOnlineValueGroup(group);
                }
            }
            // A connection error during the read may have started a reconnect, so the socket is
            // checked again and a lost connection is reported.
            if (!this.m_Plc.IsConnected)
            {
                Trace.WriteLine("S7PlusOnlineAccess.GetValues: No longer conected after read");
                this.UpdateIsConnected(false);
                return new OnlineOperationResult("No longer connected after read", 0);
            }
            if (m_IsVerboseTraceActive)
            {
                // Exceptions while tracing are swallowed so that logging cannot turn a successful
                // read into a failure.
                try
                {
                    int index = 0;
                    foreach (TalbeTor.HmiScreen.Online.Communication.IOnlineValue value in values)
                    {
                        if (value != null)
                        {
                            string addressId = value.Description.AddressId.ToString();
                            string valueText = (value.ExtendedValue == null) ? "EMPTY" : value.ExtendedValue.ToString();
                            Trace.WriteLine("S7PlusOnlineAccess.GetValues OnlineValue ( " + index.ToString() + "): " + addressId + " = " + valueText);
                        }
                        index++;
                    }
                }
                catch (Exception)
                {
                }
            }
            return OnlineOperationResult.Succeeded;
        }

        /// <summary>
        /// Writes every value's ExtendedValue to the PLC. The first failing group disconnects the
        /// driver and its result is returned; groups written before it stay written.
        /// </summary>
        public OnlineOperationResult SetValues(IEnumerable<TalbeTor.HmiScreen.Online.Communication.IOnlineValue> values)
        {
            if (!this.IsConnected)
            {
                Trace.WriteLine("S7PlusOnlineAccess.SetValues: IsConnected");
                return new OnlineOperationResult("Adapter no longer connected", 0);
            }
            if (!this.m_Plc.IsConnected)
            {
                Trace.WriteLine("S7PlusOnlineAccess.SetValues: m_Plc.IsConnected = false");
                this.UpdateIsConnected(false);
                return new OnlineOperationResult("Socket no longer connected", 0);
            }
            lock (this.m_SyncObject)
            {
                values = OnlineUtilities.GetOrderedOnlineValues(values);
                IEnumerable<SpecificOnlineValueGroup> groups = this.GetGroupsByDataBlockAndDataType(values);
                // Writes are also split into runs of adjacent values before size chunking. A BOOL
                // bit takes the read-modify-write path in WriteOnlineValueGroup only when it ends
                // up alone in its group.
                IEnumerable<SpecificOnlineValueGroup> blockGroups = this.SplitGroupsByAdjacentBlocks(groups).ToArray<SpecificOnlineValueGroup>();
                foreach (SpecificOnlineValueGroup group in this.SplitGroupsBySize(blockGroups).ToArray<SpecificOnlineValueGroup>())
                {
                    OnlineOperationResult result = this.WriteOnlineValueGroup(group);
                    if (!result.IsSucceeded)
                    {
                        this.Disconnect();
                        return result;
                    }
                }
            }
            if (!this.m_Plc.IsConnected)
            {
                Trace.WriteLine("S7PlusOnlineAccess.GetValues: No longer conected after write");
                this.UpdateIsConnected(false);
                return new OnlineOperationResult("No longer connected after write", 0);
            }
            return OnlineOperationResult.Succeeded;
        }

        /// <summary>
        /// Only stores the file name. The config is read later, on the first Connect or GetService
        /// call, and only if none was passed to the constructor.
        /// </summary>
        public void Initialize(string param)
        {
            this.m_CustomConfigFileName = param;
        }

        /// <summary>
        /// Returns the instance for any type it implements, a newly built IOnlineAccessDescription,
        /// or null for other types. The description carries the default region type and, for
        /// data-block regions, the default block number, under the same "regionType" and "db" keys
        /// that GetRegionType and GetDataBlock read.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }
            if (serviceType.IsInstanceOfType(this))
            {
                return this;
            }
            if (serviceType == typeof(IOnlineAccessDescription))
            {
                lock (this)
                {
                    if (this.m_ControllerConfig == null)
                    {
                        this.m_ControllerConfig = new S7ControllerConfig(this.m_CustomConfigFileName);
                    }
                    Dictionary<string, string> customParameters = new Dictionary<string, string>();
                    DataType defaultRegionType = this.m_ControllerConfig.DefaultRegionType;
                    customParameters.Add("regionType", defaultRegionType.ToString());
                    if (this.m_ControllerConfig.DefaultRegionType == S7.Net.DataType.DataBlock)
                    {
                        customParameters.Add("db", this.m_ControllerConfig.DefaultDataBlock.ToString(CultureInfo.InvariantCulture));
                    }
                    return new OnlineAccessDescription(customParameters, false, SupportedDataTypes);
                }
            }
            return null;
        }

        /// <summary>
        /// A lone bit value is written by reading its containing byte, changing that bit and
        /// writing the byte back, so the byte's other bits keep their PLC values. Other values are
        /// written one at a time at their own start addresses, and whole arrays are rejected. An
        /// unexpected exception, such as an ExtendedValue of the wrong type, disconnects the
        /// driver.
        /// </summary>
        private OnlineOperationResult WriteOnlineValueGroup(SpecificOnlineValueGroup group)
        {
            try
            {
                if ((group.OnlineValues.Count == 1) && group.OnlineValues.First<TalbeTor.HmiScreen.Online.Communication.IOnlineValue>().Description.IsBit)
                {
                    TalbeTor.HmiScreen.Online.Communication.IOnlineValue bitValue = group.OnlineValues.First<TalbeTor.HmiScreen.Online.Communication.IOnlineValue>();
                    if (!string.Equals(bitValue.Description.DataType, "BOOL", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return new OnlineOperationResult("Bit only allowed for BOOL datatype", 0);
                    }
                    // The byte value reuses the bit's start address and custom parameters, so it
                    // targets the same region and block, typed as USInt.
                    TalbeTor.HmiScreen.Online.Communication.IOnlineValue byteValue = new TalbeTor.HmiScreen.Online.Communication.OnlineValue(new TalbeTor.HmiScreen.Online.Communication.OnlineValueDescription(new TalbeTor.HmiScreen.Online.Communication.AddressId(bitValue.Description.StartAddress, null), bitValue.Description.CustomParameters, "USInt", 1));
                    SpecificOnlineValueGroup byteGroup = new SpecificOnlineValueGroup(group.DataBlock, group.DataType, new List<TalbeTor.HmiScreen.Online.Communication.IOnlineValue> { byteValue });
                    OnlineOperationResult result = this.ReadOnlineValueGroup(byteGroup);
                    if (!result.IsSucceeded)
                    {
                        Trace.WriteLine("WriteOnlineValueGroup: ReadOnlineValueGroup returned false");
                        return result;
                    }
                    // A null ExtendedValue means the current byte is unknown, and writing anyway
                    // would overwrite the neighbouring bits.
                    if (this.HasValueErrors(byteGroup.OnlineValues))
                    {
                        Trace.WriteLine("WriteOnlineValueGroup: hasValueErrors = true");
                        return new OnlineOperationResult("Not all values could be accessed while reading", 0);
                    }
                    foreach (TalbeTor.HmiScreen.Online.Communication.IOnlineValue readValue in byteGroup.OnlineValues)
                    {
                        Trace.WriteLine("WriteOnlineValueGroup: Read before write of " + readValue.Description.AddressId.Register.ToString() + ": " + ((readValue.ExtendedValue == null) ? "null" : readValue.ExtendedValue.ToString()));
                    }
                    // The cast requires ExtendedValue to be a boxed bool; any other type throws
                    // into the outer catch.
                    byte newByte = (bool) bitValue.ExtendedValue ? ((byte) OnlineUtilities.SetBit(byteValue.Value, bitValue.Description.Bit)) : ((byte) OnlineUtilities.ClearBit(byteValue.Value, bitValue.Description.Bit));
                    byteValue.ExtendedValue = newByte;
                    // The modified byte group is written through this same method.
                    return this.WriteOnlineValueGroup(byteGroup);
                }
                // Each value in a group, string or not, is written at its own start address.
                foreach (TalbeTor.HmiScreen.Online.Communication.IOnlineValue value in group.OnlineValues)
                {
                    if (IsStringDataType(value.Description.DataType))
                    {
                        if (!this.WriteString(group, value))
                        {
                            Trace.WriteLine("S7PlusOnlineAccess.WriteOnlineValueGroup: WriteString failed");
                            this.Disconnect();
                            return new OnlineOperationResult("Error while writing a string", 0);
                        }
                    }
                    else
                    {
                        if (IsArray(value.Description.DataType))
                        {
                            return new OnlineOperationResult("Writing a complete array is not supported", 0);
                        }
                        object extendedValue = value.ExtendedValue;
                        Type type = GetDataType(value.Description);
                        // Convert.ChangeType throws when the value cannot be converted or does not
                        // fit. That exception lands in the outer catch, which disconnects the
                        // driver.
                        if (extendedValue.GetType() != type)
                        {
                            extendedValue = Convert.ChangeType(extendedValue, type);
                        }
                        byte[] buffer = ToByteArray(extendedValue);
                        // Marshaled bytes are in host order, and reversing them gives the
                        // big-endian order of S7 memory. For example, the 16-bit value 0x1234
                        // marshals on a little-endian host as 34 12 and is sent as 12 34.
                        buffer = buffer.Reverse<byte>().ToArray<byte>();
                        try
                        {
                            this.m_Plc.WriteBytes(group.DataType, group.DataBlock, value.Description.StartAddress, buffer);
                        }
                        catch (Exception exception)
                        {
                            // A connection-class error forces a reconnect; other errors reconnect
                            // only if the socket itself dropped. This method then returns without
                            // disconnecting, but SetValues disconnects on the failure.
                            this.TracePlcException(exception, "WriteOnlineValueGroup", 0x2e0);
                            this.TryReconnectIfTcpClientDisconnected(IsConnectionError(exception));
                            return new OnlineOperationResult(exception.Message, 0);
                        }
                    }
                }
                return OnlineOperationResult.Succeeded;
            }
            catch (Exception exception2)
            {
                Trace.WriteLine("S7PlusOnlineAccess.WriteOnlineValueGroup: " + ((exception2 == null) ? null : exception2.ToString()));
                this.Disconnect();
                return new OnlineOperationResult(exception2.Message, 0);
            }
        }

        /// <summary>
        /// True when any value was left without data, which is how read failures show up on the
        /// values.
        /// </summary>
        private bool HasValueErrors(IEnumerable<TalbeTor.HmiScreen.Online.Communication.IOnlineValue> onlineValues)
        {
            foreach (TalbeTor.HmiScreen.Online.Communication.IOnlineValue value in onlineValues)
            {
                if (value.ExtendedValue == null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the current-length header and characters of a STRING or WSTRING, starting after
        /// the max-length header (1 byte, or 2 for WSTRING), which is left untouched. Text is cut
        /// to the capacity in the type name, capped at 254 or 16382 characters, and a STRING
        /// without brackets gets 254. Null text is written as empty. For example, "AB" into
        /// STRING[10] at byte 20 writes 02 41 42 starting at byte 21.
        /// </summary>
        private bool WriteString(SpecificOnlineValueGroup group, TalbeTor.HmiScreen.Online.Communication.IOnlineValue value)
        {
            string extendedValue = value.ExtendedValue as string;
            if (extendedValue == null)
            {
                extendedValue = "";
            }
            bool isWString = value.Description.DataType.StartsWith("W", StringComparison.InvariantCultureIgnoreCase);
            int lengthOffset = isWString ? 2 : 1;
            int index = GetIndex(value.Description.DataType, isWString);
            List<byte> bytes = new List<byte>();
            if (isWString)
            {
                if (index > 0x3ffe)
                {
                    index = 0x3ffe;
                }
                char[] chars = extendedValue.ToCharArray().Take<char>(index).ToArray<char>();
                byte[] charBytes = Encoding.BigEndianUnicode.GetBytes(chars, 0, chars.Length);
                // The two-byte character count is reversed into big-endian order, matching
                // GetS7Uint on the read side.
                IEnumerable<byte> lengthBytes = ToByteArray((ushort) chars.Length).Reverse<byte>();
                bytes.AddRange(lengthBytes);
                bytes.AddRange(charBytes);
            }
            else
            {
                if (index > 0xfe)
                {
                    index = 0xfe;
                }
                char[] chars = extendedValue.ToCharArray().Take<char>(index).ToArray<char>();
                byte[] charBytes = Encoding.Default.GetBytes(chars, 0, chars.Length);
                bytes.Add((byte) chars.Length);
                bytes.AddRange(charBytes);
            }
            try
            {
                this.m_Plc.WriteBytes(group.DataType, group.DataBlock, value.Description.StartAddress + lengthOffset, bytes.ToArray());
            }
            catch (Exception exception)
            {
                this.TracePlcException(exception, "WriteString", 0x339);
                this.TryReconnectIfTcpClientDisconnected(IsConnectionError(exception));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies a boxed value's marshaled bytes, in host byte order, into a new array sized by
        /// Marshal.SizeOf.
        /// </summary>
        public static byte[] ToByteArray(object value)
        {
            byte[] destination = new byte[Marshal.SizeOf(value)];
            GCHandle handle = GCHandle.Alloc(destination, GCHandleType.Pinned);
            Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
            handle.Free();
            return destination;
        }

        /// <summary>
        /// Reverse of ToByteArray: reads the first SizeOf(anyType) bytes into a boxed instance and
        /// ignores any extra input. Returns null when rawData is too short or any marshaling step
        /// throws.
        /// </summary>
        public static object FromByteArray(byte[] rawData, Type anyType)
        {
            try
            {
                int cb = Marshal.SizeOf(anyType);
                if (cb <= rawData.Length)
                {
                    IntPtr destination = Marshal.AllocHGlobal(cb);
                    Marshal.Copy(rawData, 0, destination, cb);
                    object result = Marshal.PtrToStructure(destination, anyType);
                    Marshal.FreeHGlobal(destination);
                    return result;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Flattens the adjacency splits of every group. Each resulting group keeps its parent's
        /// block and region.
        /// </summary>
        private IEnumerable<SpecificOnlineValueGroup> SplitGroupsByAdjacentBlocks(IEnumerable<SpecificOnlineValueGroup> groups)
        {
            List<SpecificOnlineValueGroup> list = new List<SpecificOnlineValueGroup>();
            foreach (SpecificOnlineValueGroup group in groups)
            {
                IEnumerable<SpecificOnlineValueGroup> groupsOfBlock = this.SplitGroupByAdjacentBlocks(group);
                list.AddRange(groupsOfBlock);
            }
            return list;
        }

        private IEnumerable<SpecificOnlineValueGroup> SplitGroupByAdjacentBlocks(SpecificOnlineValueGroup group)
        {
            IEnumerable<TalbeTor.HmiScreen.Online.Communication.OnlineValueGroup> adjacentBlocks = OnlineUtilities.GetAdjacentBlocks(group.OnlineValues);
            List<SpecificOnlineValueGroup> list = new List<SpecificOnlineValueGroup>();
            foreach (TalbeTor.HmiScreen.Online.Communication.OnlineValueGroup block in adjacentBlocks)
            {
                list.Add(new SpecificOnlineValueGroup(group.DataBlock, group.DataType, block.ContainingOnlineValues));
            }
            return list;
        }

        private int GetDataBlock(TalbeTor.HmiScreen.Online.Communication.IOnlineValue value)
        {
            return this.GetDataBlock(value.Description.CustomParameters);
        }

        /// <summary>
        /// Parses the "db" custom parameter as an invariant-culture integer, so non-numeric text
        /// throws FormatException. Without the parameter, the default block from the last Connect
        /// is used.
        /// </summary>
        private int GetDataBlock(IDictionary<string, string> customParameters)
        {
            if (customParameters != null)
            {
                string dataBlockText = null;
                if (customParameters.TryGetValue("db", out dataBlockText))
                {
                    return Convert.ToInt32(dataBlockText, CultureInfo.InvariantCulture);
                }
            }
            return this.m_DefaultDataBlock;
        }

        private static Type GetDataType(TalbeTor.HmiScreen.Online.Communication.OnlineValueDescription description)
        {
            return PlcDataTypeUtilities.GetType(description.DataType);
        }

        /// <summary>
        /// Enum.Parse accepts a member name or a number and matches names case-sensitively. Without
        /// the parameter the config default applies, which requires the config to be loaded.
        /// </summary>
        private S7.Net.DataType GetRegionType(TalbeTor.HmiScreen.Online.Communication.OnlineValueDescription description)
        {
            if (description.CustomParameters != null)
            {
                string str = null;
                if (description.CustomParameters.TryGetValue("regionType", out str))
                {
                    return (S7.Net.DataType) Enum.Parse(typeof(S7.Net.DataType), str);
                }
            }
            return this.m_ControllerConfig.DefaultRegionType;
        }

        /// <summary>
        /// Byte size of a declared type. STRING[n] takes n+2: two header bytes plus the characters.
        /// WSTRING[n] takes (n+2)*2, an array takes its count times the element size, and anything
        /// else comes from PlcDataTypeUtilities. For example, STRING[10] is 12 bytes and
        /// WSTRING[10] is 24.
        /// </summary>
        private static int GetLengthInBytes(string dataType)
        {
            if (dataType.StartsWith("STRING", StringComparison.InvariantCultureIgnoreCase))
            {
                return (2 + GetIndex(dataType, false));
            }
            if (dataType.StartsWith("WSTRING", StringComparison.InvariantCultureIgnoreCase))
            {
                return ((2 + GetIndex(dataType, true)) * 2);
            }
            if (IsArray(dataType))
            {
                string str;
                int num;
                GetArrayInformation(dataType, out str, out num);
                return (num * PlcDataTypeUtilities.GetSizeInBytes(str));
            }
            return PlcDataTypeUtilities.GetSizeInBytes(dataType);
        }

        /// <summary>
        /// Splits "BASE[count]" into its parts; for example, "INT[5]" gives INT and 5. Any parse
        /// failure leaves the defaults INT and 0, so callers see a zero count instead of an
        /// exception.
        /// </summary>
        private static void GetArrayInformation(string dataType, out string baseType, out int count)
        {
            baseType = "INT";
            count = 0;
            try
            {
                int index = dataType.IndexOf('[');
                int endIndex = dataType.IndexOf(']');
                string s = dataType.Substring(index + 1, (endIndex - index) - 1);
                baseType = dataType.Substring(0, index);
                count = (int) uint.Parse(s, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Anything that ends in ']' and is not a string type counts as an array, so STRING[10] is
        /// excluded.
        /// </summary>
        private static bool IsArray(string dataType)
        {
            return (!IsStringDataType(dataType) && dataType.EndsWith("]"));
        }

        private static bool IsStringDataType(string dataType)
        {
            if (dataType.StartsWith("STRING", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            if (dataType.StartsWith("WSTRING", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the number between the brackets; for example, "STRING[20]" gives 20. The
        /// substring runs from after '[' up to the last character, which is taken to be ']'. A
        /// STRING without brackets defaults to 254, a WSTRING without brackets throws, and
        /// non-numeric content makes int.Parse throw.
        /// </summary>
        private static int GetIndex(string dataType, bool isWString)
        {
            int index = dataType.IndexOf('[');
            if (index < 0)
            {
                if (!isWString)
                {
                    return 0xfe;
                }
                throw new NotSupportedException("[ not found in string");
            }
            string s = dataType.Substring(index + 1, (dataType.Length - 2) - index);
            return int.Parse(s, NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Tries the whole group in one request. If that fails and the group has several values,
        /// each value is read again on its own, so one bad address does not blank its neighbours.
        /// The result is then the last failing single read, or success if every single read passes.
        /// </summary>
        private OnlineOperationResult ReadOnlineValueGroup(SpecificOnlineValueGroup onlineValueGroup)
        {
            OnlineOperationResult result = this.ReadOnlineValueGroupInternal(onlineValueGroup);
            if (!result.IsSucceeded && (onlineValueGroup.OnlineValues.Count > 1))
            {
                result = OnlineOperationResult.Succeeded;
                foreach (TalbeTor.HmiScreen.Online.Communication.IOnlineValue value in onlineValueGroup.OnlineValues)
                {
                    SpecificOnlineValueGroup group = new SpecificOnlineValueGroup(onlineValueGroup.DataBlock, onlineValueGroup.DataType, new List<TalbeTor.HmiScreen.Online.Communication.IOnlineValue> { value });
                    OnlineOperationResult operationResult = this.ReadOnlineValueGroupInternal(group);
                    if (!operationResult.IsSucceeded)
                    {
                        result = operationResult;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the group's byte range in one request and decodes each value from its offset
        /// relative to the first register. If the request throws or returns a different number of
        /// bytes than asked, every value is set to null and a reconnect is attempted. An exception
        /// while decoding is returned as a failure, and values already decoded keep their new data.
        /// </summary>
        private OnlineOperationResult ReadOnlineValueGroupInternal(SpecificOnlineValueGroup onlineValueGroup)
        {
            try
            {
                int registerCount = onlineValueGroup.GetRegisterCount();
                byte[] byteStream = null;
                bool forceReconnect = false;
                string message = null;
                try
                {
                    byteStream = this.m_Plc.ReadBytes(onlineValueGroup.DataType, onlineValueGroup.DataBlock, onlineValueGroup.GetFirstRegister(), registerCount);
                }
                catch (Exception exception)
                {
                    this.TracePlcException(exception, "ReadOnlineValueGroupInternal", 0x451);
                    forceReconnect = IsConnectionError(exception);
                    message = exception.Message;
                }
                if ((byteStream == null) || !this.IsByteStreamComplete(byteStream, registerCount))
                {
                    foreach (TalbeTor.HmiScreen.Online.Communication.IOnlineValue value in onlineValueGroup.OnlineValues)
                    {
                        value.ExtendedValue = null;
                    }
                    this.TryReconnectIfTcpClientDisconnected(forceReconnect);
                    return new OnlineOperationResult((message == null) ? "Read error" : message, 0);
                }
                // Offsets below are relative to this address. For a lone string it already lies
                // past the max-length header, which matches the arithmetic in
                // GetStringFromByteArray.
                int startAddress = onlineValueGroup.GetFirstRegister();
                foreach (TalbeTor.HmiScreen.Online.Communication.IOnlineValue value in onlineValueGroup.OnlineValues)
                {
                    if (IsStringDataType(value.Description.DataType))
                    {
                        value.ExtendedValue = GetStringFromByteArray(value.Description, byteStream, startAddress);
                    }
                    else if (IsArray(value.Description.DataType))
                    {
                        value.ExtendedValue = this.GetArrayFromByteArray(value.Description, byteStream, startAddress);
                    }
                    else if (value.Description.IsBit)
                    {
                        // The comparison is exact and case-sensitive. Any other bit type throws
                        // into the outer catch and fails the whole group.
                        if (value.Description.DataType != "BOOL")
                        {
                            throw new NotSupportedException();
                        }
                        int bitByte = byteStream[value.Description.StartAddress - startAddress];
                        value.ExtendedValue = OnlineUtilities.GetBit(bitByte, value.Description.Bit) == 1;
                        if (m_IsVerboseTraceActive)
                        {
                            try
                            {
                                Trace.WriteLine("S7PlusOnlineAccess.ReadOnlineValueGroupInternal IsBit: " + value.Description.AddressId.ToString() + " = " + value.ExtendedValue.ToString() + " from " + bitByte.ToString());
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    else
                    {
                        int lengthInBytes = GetLengthInBytes(value.Description.DataType);
                        byte[] buffer = new byte[lengthInBytes];
                        int rawDataOffset = value.Description.StartAddress - startAddress;
                        for (int i = 0; i < lengthInBytes; i++)
                        {
                            buffer[i] = byteStream[rawDataOffset + i];
                        }
                        // The stream is big-endian, so the bytes are reversed back into host order
                        // for FromByteArray.
                        buffer = buffer.Reverse<byte>().ToArray<byte>();
                        object convertedValue = FromByteArray(buffer, GetDataType(value.Description));
                        // A conversion failure is recorded on the value through Quality, and the
                        // remaining values are still decoded.
                        if (convertedValue == null)
                        {
                            value.ExtendedValue = null;
                            value.Quality = new OnlineValueQuality(false, "Could not get data from stream");
                        }
                        else
                        {
                            try
                            {
                                value.ExtendedValue = convertedValue;
                            }
                            catch (Exception exception2)
                            {
                                value.ExtendedValue = null;
                                value.Quality = new OnlineValueQuality(false, exception2.Message);
                            }
                        }
                    }
                }
                return OnlineOperationResult.Succeeded;
            }
            catch (Exception exception3)
            {
                Trace.WriteLine("S7PlusOnlineAccess.ReadOnlineValueGroupInternal: ERROR: " + ((exception3 == null) ? null : exception3.ToString()));
                return new OnlineOperationResult(exception3.Message, 0);
            }
        }

        private bool IsByteStreamComplete(byte[] byteStream, int registerCount)
        {
            if (byteStream == null)
            {
                return false;
            }
            return (byteStream.Length == registerCount);
        }

        /// <summary>
        /// Decodes count elements of the base type, each sizeInBytes wide and reversed from
        /// big-endian. Element i starts at the value's offset plus i times the element size. For
        /// example, with a stream starting at 8, an array at 10 of 2-byte elements is read from
        /// offsets 2, 4, 6 and so on.
        /// </summary>
        private object GetArrayFromByteArray(TalbeTor.HmiScreen.Online.Communication.OnlineValueDescription description, byte[] byteStream, int byteStreamOffset)
        {
            string baseType;
            int count;
            GetArrayInformation(description.DataType, out baseType, out count);
            int sizeInBytes = PlcDataTypeUtilities.GetSizeInBytes(baseType);
            Type type = PlcDataTypeUtilities.GetType(baseType);
            Array array = Array.CreateInstance(type, count);
            for (int i = 0; i < count; i++)
            {
                byte[] buffer = new byte[sizeInBytes];
                int offset = (description.StartAddress - byteStreamOffset) + (sizeInBytes * i);
                for (int j = 0; j < sizeInBytes; j++)
                {
                    buffer[j] = byteStream[offset + j];
                }
                buffer = buffer.Reverse<byte>().ToArray<byte>();
                object element = FromByteArray(buffer, type);
                array.SetValue(element, i);
            }
            return array;
        }

        /// <summary>
        /// STRING is laid out as a 1-byte max length, a 1-byte current length, then characters.
        /// WSTRING uses 2 bytes for each of these. Only the current length is used, so unused
        /// capacity is ignored and a zero length gives an empty string. For example, at offset 0
        /// the STRING bytes 0A 02 41 42 give length 2 and the text "AB".
        /// </summary>
        private static string GetStringFromByteArray(TalbeTor.HmiScreen.Online.Communication.OnlineValueDescription description, byte[] byteStream, int byteStreamOffset)
        {
            bool isWString = description.DataType.StartsWith("W", StringComparison.InvariantCultureIgnoreCase);
            int s7Uint;
            if (isWString)
            {
                s7Uint = GetS7Uint(byteStream, (2 + description.StartAddress) - byteStreamOffset);
            }
            else
            {
                s7Uint = byteStream[(1 + description.StartAddress) - byteStreamOffset];
            }
            int elementSize = isWString ? 2 : 1;
            int startIndex = (2 * elementSize) + (description.StartAddress - byteStreamOffset);
            int endIndex = startIndex + (s7Uint * elementSize) - 1;
            string text;
            if (isWString)
            {
                text = new string(Encoding.BigEndianUnicode.GetChars(byteStream, startIndex, (endIndex - startIndex) + 1));
            }
            else
            {
                text = new string(Encoding.Default.GetChars(byteStream, startIndex, (endIndex - startIndex) + 1));
            }
            return text;
        }

        /// <summary>
        /// Reads a big-endian 16-bit unsigned number; for example, the bytes 00 0A give 10.
        /// </summary>
        private static int GetS7Uint(byte[] byteStream, int startAddress)
        {
            byte[] bytes = new byte[2];
            for (int i = 0; i < 2; i++)
            {
                bytes[i] = byteStream[startAddress + i];
            }
            bytes = bytes.Reverse<byte>().ToArray<byte>();
            return (ushort) FromByteArray(bytes, typeof(ushort));
        }

        /// <summary>
        /// Buckets values by data block and region type using OnlineValueGroupId. Within a bucket
        /// the input order is kept, and the later splitting and the first-register calculation work
        /// from that order.
        /// </summary>
        private IEnumerable<SpecificOnlineValueGroup> GetGroupsByDataBlockAndDataType(IEnumerable<TalbeTor.HmiScreen.Online.Communication.IOnlineValue> values)
        {
            Dictionary<OnlineValueGroupId, SpecificOnlineValueGroup> groupsById = new Dictionary<OnlineValueGroupId, SpecificOnlineValueGroup>();
            foreach (TalbeTor.HmiScreen.Online.Communication.IOnlineValue value in values)
            {
                int dataBlock = this.GetDataBlock(value);
                S7.Net.DataType regionType = this.GetRegionType(value.Description);
                OnlineValueGroupId key = new OnlineValueGroupId(dataBlock, regionType);
                SpecificOnlineValueGroup group;
                if (!groupsById.TryGetValue(key, out group))
                {
                    group = new SpecificOnlineValueGroup(dataBlock, regionType);
                    groupsById.Add(key, group);
                }
                group.OnlineValues.Add(value);
            }
            return groupsById.Values;
        }

        /// <summary>
        /// Changes the flag and raises IsConnectedChanged only on an actual change, so repeated
        /// calls with the same state are silent. Handlers run synchronously on the calling thread,
        /// possibly while m_SyncObject is held.
        /// </summary>
        private void UpdateIsConnected(bool isConnected)
        {
            if (this.m_IsConnected != isConnected)
            {
                Trace.WriteLine("S7PlusOnlineAccess.UpdateIsConnected: isConnected = " + isConnected.ToString());
                this.m_IsConnected = isConnected;
                EventHandler isConnectedChanged = this.IsConnectedChanged;
                if (isConnectedChanged != null)
                {
                    isConnectedChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Rebuilds the connection when the driver still counts as connected and either a
        /// connection-class error was seen or the client reports its socket closed. The old client
        /// is closed with errors ignored, then Connect runs under the same lock.
        /// </summary>
        private void TryReconnectIfTcpClientDisconnected(bool forceReconnect)
        {
            lock (this.m_SyncObject)
            {
                if (this.m_IsConnected && (forceReconnect || !this.m_Plc.IsConnected))
                {
                    this.TraceError(string.Format("Reconnecting: forceReconnect={0}, m_Plc.IsConnected={1}", forceReconnect, this.m_Plc.IsConnected), "TryReconnectIfTcpClientDisconnected", 1381);
                    if (this.m_IsConnected)
                    {
                        try
                        {
                            this.m_Plc.Close();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    this.m_Plc = null;
                    this.Connect();
                }
            }
        }

        /// <summary>
        /// Prefixes the S7.Net error code when the exception is a PlcException. Callers here pass
        /// explicit numbers as lineNumber, which replace the caller-line default.
        /// </summary>
        private void TracePlcException(Exception exception, [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            StringBuilder builder = new StringBuilder();
            S7.Net.PlcException exception2 = exception as S7.Net.PlcException;
            if (exception2 != null)
            {
                builder.Append(string.Format("{0}: {1}", exception2.ErrorCode, exception2.Message));
            }
            else
            {
                builder.Append(exception.Message);
            }
            this.TraceError(builder.ToString(), memberName, lineNumber);
        }

        /// <summary>
        /// Produces one trace line of the form "S7PlusOnlineAccess.&lt;member&gt;.&lt;number&gt;:
        /// &lt;text&gt;".
        /// </summary>
        private void TraceError(string errorText, [CallerMemberName] string memberName = "", [CallerLineNumber] int lineNumber = 0)
        {
            StringBuilder builder = new StringBuilder("S7PlusOnlineAccess." + memberName + "." + lineNumber.ToString(CultureInfo.InvariantCulture) + ": ");
            builder.Append(errorText);
            Trace.WriteLine(builder.ToString());
        }

        /// <summary>
        /// Only the S7.Net ConnectionError and IPAddressNotAvailable codes count; other exceptions
        /// lead to a reconnect only if the socket itself dropped.
        /// </summary>
        private static bool IsConnectionError(Exception exception)
        {
            S7.Net.PlcException exception2 = exception as S7.Net.PlcException;
            if (exception2 != null)
            {
                S7.Net.ErrorCode errorCode = exception2.ErrorCode;
                return ((errorCode == S7.Net.ErrorCode.ConnectionError) || (errorCode == S7.Net.ErrorCode.IPAddressNotAvailable));
            }
            return false;
        }

        private IEnumerable<SpecificOnlineValueGroup> SplitGroupsBySize(IEnumerable<SpecificOnlineValueGroup> groups)
        {
            List<SpecificOnlineValueGroup> list = new List<SpecificOnlineValueGroup>();
            foreach (SpecificOnlineValueGroup group in groups)
            {
                IEnumerable<SpecificOnlineValueGroup> groupsOfSize = this.SplitGroupBySize(group);
                list.AddRange(groupsOfSize);
            }
            return list;
        }

        /// <summary>
        /// Cuts a group into chunks whose bytes, from the chunk's first start address to the
        /// furthest end byte, span at most 50. A value that would push past that limit starts a new
        /// chunk at its own address. For example, values at 0 (ending at 1), 40 (ending at 41) and
        /// 48 (ending at 51) give spans of 2, 42 and then 52, so the third value opens a second
        /// chunk.
        /// </summary>
        private IEnumerable<SpecificOnlineValueGroup> SplitGroupBySize(SpecificOnlineValueGroup group)
        {
            int startAddress = -1;
            int endAddress = -1;
            int maxChunkSize = 50;
            List<List<TalbeTor.HmiScreen.Online.Communication.IOnlineValue>> chunks = new List<List<TalbeTor.HmiScreen.Online.Communication.IOnlineValue>>();
            List<TalbeTor.HmiScreen.Online.Communication.IOnlineValue> chunk = new List<TalbeTor.HmiScreen.Online.Communication.IOnlineValue>();
            foreach (TalbeTor.HmiScreen.Online.Communication.IOnlineValue value in group.OnlineValues)
            {
                if (startAddress < 0)
                {
                    startAddress = value.Description.StartAddress;
                    endAddress = startAddress;
                }
                int lastByteAddress = (value.Description.StartAddress + GetLengthInBytes(value.Description.DataType)) - 1;
                if (lastByteAddress > endAddress)
                {
                    endAddress = lastByteAddress;
                }
                if (((endAddress - startAddress) + 1) > maxChunkSize)
                {
                    chunks.Add(chunk);
                    chunk = new List<TalbeTor.HmiScreen.Online.Communication.IOnlineValue>();
                    startAddress = value.Description.StartAddress;
                    endAddress = startAddress;
                    chunk.Add(value);
                }
                else
                {
                    chunk.Add(value);
                }
            }
            if (chunk.Count > 0)
            {
                chunks.Add(chunk);
            }
            List<SpecificOnlineValueGroup> groups = new List<SpecificOnlineValueGroup>();
            foreach (List<TalbeTor.HmiScreen.Online.Communication.IOnlineValue> chunkValues in chunks)
            {
                groups.Add(new SpecificOnlineValueGroup(group.DataBlock, group.DataType, chunkValues));
            }
            return groups;
        }
    }
}
