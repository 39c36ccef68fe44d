using Modbus.Device;
using Modbus.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TalbeTor.HmiScreen.Online.Communication;

namespace BrideVik.Online.Modbus.Standard
{
    /// <summary>
    /// This class is used for modbus communcations. It implements a thread safe interface and supports
    /// bit level read and write access to specific modbus registers.
    /// </summary>
    public sealed class ModbusOnlineAccess : IOnlineAccessDriver, IOnlineAccessTimeoutSupport
    {
        #region Delegates

        //delegate for the communication with the PLC
        internal delegate OnlineOperationResult PlcCall(IEnumerable<IOnlineValue> values);

        #endregion

        public event EventHandler IsConnectedChanged;

        /// <summary>
        /// Maximum number of retries.
        /// </summary>
        private const int m_MaxRetriesBeforeDisconnect = 1;

        /// <summary>
        /// Object synchronizing the access to C# things in this class (communication with Modbus still needs to be synchronized as well)
        /// </summary>
        private readonly object m_SyncObject;

        /// <summary>
        /// Current modbus configuration.
        /// </summary>
        private readonly ModbusConfig m_ModbusConfig;

        /// <summary>
        /// Flag whether the driver is connected.
        /// </summary>
        private volatile bool m_IsConnected;

        /// <summary>
        /// Modbus master to communicate with.
        /// </summary>
        private ModbusMaster m_ModbusMaster;

        /// <summary>
        /// Serial port used for communication.
        /// </summary>
        private SerialPort m_SerialPort;

        /// <summary>
        /// Tcp client used for communication.
        /// </summary>
        private TcpClient m_TcpClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModbusOnlineAccess" /> class.
        /// </summary>
        /// <param name="modbusConfig">The modbus config.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public ModbusOnlineAccess(ModbusConfig modbusConfig)
        {
            if (modbusConfig == null)
            {
                throw new ArgumentNullException(nameof(modbusConfig));
            }

            this.m_ModbusConfig = modbusConfig;
            this.m_SyncObject = new object();
        }

        /// <summary>
        /// Releases resources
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
        /// Is the driver connected to an online source.
        /// </summary>
        /// <returns>true if connected, false otherwise</returns>
        public bool IsConnected
        {
            get { return this.m_IsConnected; }
        }

        /// <summary>
        /// Implementation of IOnlineAccessTimeoutSupport
        /// </summary>
        public int TimeoutInMilliseconds
        {
            get
            {
                var modbusConfig = this.m_ModbusConfig;
                if (modbusConfig?.TcpClientConfig != null)
                {
                    return modbusConfig.TcpClientConfig.TimeoutInMilliseconds;
                }

                if (modbusConfig?.SerialPortConfig != null)
                {
                    return modbusConfig.SerialPortConfig.TimeoutInMilliseconds;
                }

                // Fallback when neither transport is configured.
                return 5000;
            }
        }

        /// <summary>
        /// Checks if the specified data type is valid
        /// </summary>
        /// <param name="dataType">The data type.</param>
        /// <returns>true if a valid data type, false otherwise</returns>
        public static bool IsValidDataType(string dataType)
        {
            return ModbusUtilities.IsValidDataType(dataType);
        }

        /// <summary>
        /// Checks if the specified data type has a valid length specification if string or array
        /// </summary>
        /// <param name="dataType">The data type.</param>
        /// <returns>true if a valid data type specification, false otherwise</returns>
        public static bool IsValidDataTypeSize(string dataType)
        {
            return ModbusUtilities.IsValidDataTypeSize(dataType);
        }

        /// <summary>
        /// Gets the maximum length of a data type
        /// </summary>
        /// <returns>The maximum data type size</returns>
        public static int MaxDataTypeSize => ModbusUtilities.MaxDataTypeSize;

        /// <summary>
        /// Connect to online source
        /// </summary>
        public OnlineOperationResult Connect()
        {
            lock (this.m_SyncObject)
            {
                // Connecting while already connected first tears down the old link, so Connect
                // also serves as a reconnect.
                if (this.m_IsConnected)
                {
                    this.Disconnect();
                }

                try
                {
                    this.CreateModbusMaster();
                    // Marked connected only after the transport opened; any failure leaves the
                    // state disconnected with the exception text as the result.
                    this.UpdateIsConnected(true);
                    return OnlineOperationResult.Succeeded;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                    this.UpdateIsConnected(false);
                    return new OnlineOperationResult(ex.Message);
                }
            }
        }

        /// <summary>
        /// Disconnect from online source
        /// </summary>
        /// <returns>true if disconnect was successful, else false</returns>
        public OnlineOperationResult Disconnect()
        {
            lock (this.m_SyncObject)
            {
                // Cleanup only happens while connected, so resources from a Connect that failed
                // are never closed here.
                if (this.m_IsConnected)
                {
                    try
                    {
                        if (this.m_SerialPort != null)
                        {
                            this.m_SerialPort.Dispose();
                        }

                        if (this.m_TcpClient != null)
                        {
                            this.m_TcpClient.Close();
                        }

                        return OnlineOperationResult.Succeeded;
                    }
                    catch (Exception ex)
                    {
                        return new OnlineOperationResult(ex.Message);
                    }
                    finally
                    {
                        // Runs even when closing throws, so the driver always ends up
                        // disconnected.
                        this.m_SerialPort = null;
                        this.m_TcpClient = null;
                        this.UpdateIsConnected(false);
                    }
                }

                return OnlineOperationResult.Succeeded;
            }
        }

        /// <summary>
        /// Get online values.
        /// </summary>
        /// <param name="values">The requested values.</param>
        public OnlineOperationResult GetValues(IEnumerable<IOnlineValue> values)
        {
            IOnlineValue[] originalValues = values?.ToArray();

            if (originalValues == null)
            {
                return OnlineOperationResult.Succeeded;
            }

            // Reads go through clones carrying the register offset, and the finally block copies
            // the results back by index, so the clone list must keep the order and count of
            // originalValues.
            IOnlineValue[] valueClones = this.ConsiderRegisterOffset(originalValues).ToArray();

            try
            {
                if (!this.IsConnected)
                {
                    return new OnlineOperationResult("Not connected before reading");
                }

                if (!this.IsSocketConnected())
                {
                    this.UpdateIsConnected(false);
                    return new OnlineOperationResult("Socket no longer connected");
                }

                OnlineOperationResult result = this.GetValuesInternal(valueClones);

                // A connection error or a lost socket ends the session here; other read errors
                // keep the connection open.
                if ((!result.IsSucceeded && result.ErrorId == (int) ReadErrorCode.ConnectionError) || !this.IsSocketConnected())
                {
                    this.Disconnect();
                }

                return result;
            }
            catch (Exception ex)
            {
                return new OnlineOperationResult(ex.Message);
            }
            finally
            {
                // Runs even on early returns and exceptions, so callers always get the clone's
                // value, which may be null when nothing was read.
                for (int i = 0; i < valueClones.Length; i++)
                {
                    originalValues[i].ExtendedValue = valueClones[i].ExtendedValue;
                    originalValues[i].Quality = valueClones[i].Quality;
                }
            }
        }

        private OnlineOperationResult GetValuesInternal(IEnumerable<IOnlineValue> values)
        {
            lock (this.m_SyncObject)
            {
                // Values are sorted before grouping because SplitGroupBySize and the register span
                // of a group depend on address order.
                values = OnlineUtilities.GetOrderedOnlineValues(values);
                IEnumerable<SpecificOnlineValueGroup> groups = this.GetGroupsByDataModelType(values);
                IEnumerable<SpecificOnlineValueGroup> splittedGroups = this.SplitGroupsBySize(groups);

                foreach (SpecificOnlineValueGroup group in splittedGroups)
                {
                    try
                    {
                        OnlineOperationResult result = this.ReadOnlineValueGroup(group);
                        if (!result.IsSucceeded && result.ErrorId == (int) ReadErrorCode.ConnectionError)
                        {
                            return result;
                        }
                    }
                    catch (Exception) { }
                }

                // handle all bit values individually. these have the same dataId as WORD values (which are now already read in the value.ExtendedValue).
                foreach (OnlineValue value in values)
                {
                    if (value.Description.IsBit && value.ExtendedValue != null)
                    {
                        try
                        {
                            bool result;
                            // The bit is taken from the in-memory byte layout of the register
                            // value, so bit 0 is the lowest bit of the first byte.
                            if (!OnlineUtilities.GetBit(ToByteArray(value.ExtendedValue), value.Description.Bit, out result))
                            {
                                value.ExtendedValue = null;
                                value.Quality = new OnlineValueQuality(false, "Error while setting bit");
                            }
                            else
                            {
                                value.ExtendedValue = result;
                            }
                        }
                        catch (Exception ex)
                        {
                            value.ExtendedValue = null;
                            value.Quality = new OnlineValueQuality(false, ex.Message);
                        }
                    }
                }

                return OnlineOperationResult.Succeeded;
            }
        }

        /// <summary>
        /// Set online values.
        /// </summary>
        /// <param name="values">The values to set.</param>
        public OnlineOperationResult SetValues(IEnumerable<IOnlineValue> values)
        {
            // The offset is applied to clones, so the caller's values keep their addresses. With
            // an offset of zero the original objects are written as they are.
            if (this.m_ModbusConfig.RegisterOffset != 0)
            {
                values = this.ConsiderRegisterOffset(values);
            }

            try
            {
                if (!this.IsConnected)
                {
                    return new OnlineOperationResult("No longer connected");
                }

                if (!this.IsSocketConnected())
                {
                    this.UpdateIsConnected(false);
                    return new OnlineOperationResult("Socket no longer connected");
                }

                // The same connection checks run again inside SetValuesInternal under the retry
                // wrapper, since the state can change between these calls.
                OnlineOperationResult result = this.ExecutePlcCallWithRetry(this.SetValuesInternal, values);

                // A write that succeeded still reports failure if the socket dropped during it.
                if (!this.IsSocketConnected())
                {
                    this.UpdateIsConnected(false);
                    return new OnlineOperationResult("Socket no longer connected after setting values");
                }

                return result;
            }
            catch (Exception ex)
            {
                return new OnlineOperationResult(ex.Message);
            }
        }

        private IEnumerable<IOnlineValue> ConsiderRegisterOffset(IEnumerable<IOnlineValue> values)
        {
            if (values == null)
            {
                return null;
            }

            List<OnlineValue> outputOnlineValues = new List<OnlineValue>();

            int registerOffset = this.m_ModbusConfig.RegisterOffset;

            foreach (IOnlineValue onlineValue in values)
            {
                OnlineValueDescription description = onlineValue.Description;
                // The offset is added to the register part only; the bit index is copied
                // unchanged. For example register 10 with offset 1 becomes register 11.
                int register = description.AddressId.Register + registerOffset;
                var tmpAddress = new AddressId(register, description.AddressId.IsBit ? (int?) description.AddressId.Bit : null);

                // The clone does not copy Quality; GetValues copies the value and the quality set
                // during a read back to the caller.
                OnlineValue clone = new OnlineValue(new OnlineValueDescription(tmpAddress, description.CustomParameters, description.DataType, description.Length));

                if (onlineValue.ExtendedValue != null)
                {
                    clone.ExtendedValue = onlineValue.ExtendedValue;
                }

                outputOnlineValues.Add(clone);
            }

            return outputOnlineValues;
        }

        private OnlineOperationResult SetValuesInternal(IEnumerable<IOnlineValue> values)
        {
            if (!this.IsConnected)
            {
                return new OnlineOperationResult("Not connected");
            }

            if (!this.IsSocketConnected())
            {
                this.UpdateIsConnected(false);
                return new OnlineOperationResult("Socket not connected");
            }

            lock (this.m_SyncObject)
            {
                foreach (IOnlineValue value in values)
                {
                    try
                    {
                        // Values are written in order and the first failure stops the rest; values
                        // already written stay written.
                        if (!this.SetValue(value))
                        {
                            // The trailing space in the message is part of the existing text.
                            return new OnlineOperationResult("Failed to set values ");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Marked as in the read path, so only a connection error ends the connection.
                        return new OnlineOperationResult(ex.Message, (int) (IsConnectionError(ex) ? ReadErrorCode.ConnectionError : ReadErrorCode.UnknownError));
                    }
                }
            }

            if (!this.IsSocketConnected())
            {
                this.UpdateIsConnected(false);
                return new OnlineOperationResult("Socket not connected");
            }

            return OnlineOperationResult.Succeeded;
        }

        private bool SetValue(IOnlineValue value)
        {
            DataAreaType dataAreaType = this.GetDataAreaType(value.Description.CustomParameters);

            if (dataAreaType == DataAreaType.Coil)
            {
                return this.SetCoilValue(value);
            }

            if (dataAreaType == DataAreaType.HoldingRegister)
            {
                if (ModbusUtilities.IsAnsiStringDataType(value.Description.DataType))
                {
                    if (!this.WriteAnsiString(value))
                    {
                        return false;
                    }

                    return true;
                }

                if (ModbusUtilities.IsUnicodeStringDataType(value.Description.DataType))
                {
                    if (!this.WriteUnicodeString(value))
                    {
                        return false;
                    }

                    return true;
                }

                if (value.Description.IsBit)
                {
                    // A bit in a holding register cannot be written alone, so the whole register
                    // is read, the bit changed, and the full register written back. A bit value
                    // that cannot be converted aborts the write.
                    bool? bitValue = this.GetBitValueAsBool(value.ExtendedValue);

                    if (bitValue == null)
                    {
                        return false;
                    }

                    // Read value we want to write into in order to preserve the other bits.
                    OnlineValue currentValue = new OnlineValue(new OnlineValueDescription(new AddressId(value.Description.StartAddress), value.Description.CustomParameters, value.Description.DataType, 1));

                    OnlineOperationResult getResult = this.GetValuesInternal(new[] { currentValue });

                    // The write goes on if the read failed but still produced a value; it stops
                    // only when both the read failed and no value came back.
                    if (!getResult.IsSucceeded && !currentValue.HasExtendedValue())
                    {
                        return false;
                    }

                    object newBitValues = FromByteArray(OnlineUtilities.SetBit(ToByteArray(currentValue.ExtendedValue), value.Description.Bit, bitValue.Value), currentValue.ExtendedValue.GetType());

                    currentValue.ExtendedValue = newBitValues;

                    // From here on the modified register value replaces the bit value, so the
                    // normal register write path below sends it.
                    value = currentValue;
                }

                object values = value.ExtendedValue;
                var valueType = this.GetDataType(value.Description.DataType);

                // Bool values are always written as a whole register holding 1 or 0.
                if (ModbusUtilities.IsBool(value.Description.DataType))
                {
                    if (!(values is bool))
                    {
                        // A non-bool input is converted to bool first, so any nonzero number
                        // becomes 1.
                        values = (bool) Convert.ChangeType(values, valueType, CultureInfo.InvariantCulture);
                    }

                    values = (bool) values ? (ushort) 1 : (ushort) 0;
                    valueType = typeof (ushort);
                }
                else if (values.GetType() != valueType)
                {
                    values = Convert.ChangeType(values, valueType, CultureInfo.InvariantCulture);
                }

                List<byte> data = ToByteArray(values).ToList();

                // The marshalled bytes are in machine order, little-endian on the usual platforms;
                // reversing the whole buffer gives the big-endian byte sequence, which
                // ConvertToWordArray then packs per register.
                if (this.m_ModbusConfig.ByteOrdering == ByteOrdering.BigEndian)
                {
                    data.Reverse();
                }

                // May add neighbouring bytes from the device so the write covers whole 16-bit
                // registers, and returns the even byte address where the write starts.
                int address = this.AlignToWordRegisters(value, data);

                ushort[] writePayload = this.ConvertToWordArray(data.ToArray());
                // A byte address is turned into a word address by halving, for example byte
                // address 14 becomes register 7. Convert.ToUInt16 throws if the result does not
                // fit in 16 bits.
                ushort startWordAddress = Convert.ToUInt16(address / 2);

                this.m_ModbusMaster.WriteMultipleRegisters((byte) this.m_ModbusConfig.SlaveId, startWordAddress, writePayload);

                return true;
            }

            throw new NotSupportedException("Invalid area type: " + dataAreaType);
        }

        /// <summary>
        /// Converts the bit value to bool.
        /// </summary>
        /// <param name="bitValue">The bit value.</param>
        /// <returns>The converted value, or null if it could not be converted</returns>
        private bool? GetBitValueAsBool(object bitValue)
        {
            if (bitValue == null)
            {
                return null;
            }

            if (bitValue is string)
            {
                if ((string) bitValue == "1")
                {
                    return true;
                }

                return false;
            }

            if (bitValue is bool)
            {
                return (bool) bitValue;
            }

            try
            {
                if (Convert.ToDouble(bitValue) == 0.0)
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private bool WriteAnsiString(IOnlineValue value)
        {
            string sValue = value.ExtendedValue as string;
            if (sValue == null)
            {
                sValue = "";
            }

            int length = value.Description.DataType.IndexOf('[') < 0 ? ModbusUtilities.MaxStringLength : ModbusUtilities.GetIndex(value.Description.DataType);
            List<byte> data = new List<byte>();

            // The length prefix is one byte, so the capacity is capped at 254 characters.
            if (length > byte.MaxValue - 1)
            {
                length = byte.MaxValue - 1;
            }

            var cs = sValue.ToCharArray();

            // use the standard Windows code page for ANSI strings (== setting Encoding.Default).
            // Usually: https://de.wikipedia.org/wiki/Codepage_1252
            byte[] ansiBytes = Encoding.Default.GetBytes(cs, 0, cs.Length).ToArray();
            // A string longer than its declared capacity fails the write and keeps the
            // connection; the string is never cut short.
            if (ansiBytes.Length > length)
            {
                return false;
            }

            // write string length into first payload byte
            data.Add((byte) ansiBytes.Length);

            // add string character bytes to the payload
            data.AddRange(ansiBytes);

            int address = this.GetByteAddress(value.Description.StartAddress);

            // With word-sized virtual registers the address is already even, so only the tail
            // needs padding; with byte-sized ones the start may be odd and AlignToWordRegisters
            // fills both sides from the device.
            if (this.m_ModbusConfig.VirtualRegisterSize == VirtualRegisterSize.Word)
            {
                // need to add an additional padding byte to guarantee completion of all words (== 16bit registers).
                if (data.Count % 2 != 0)
                {
                    data.Add(0);
                }
            }
            else
            {
                address = this.AlignToWordRegisters(value, data);
            }

            // Each byte pair is packed with the first byte as the high byte of the register, no
            // matter what ByteOrdering is set; the read path reverses this swap.
            ushort[] writePayload = this.ConvertToBigEndianWordArray(data.ToArray());

            // calculate start addres ws a WORD address
            this.m_ModbusMaster.WriteMultipleRegisters((byte) this.m_ModbusConfig.SlaveId, (ushort) (address / 2), writePayload);

            return true;
        }

        private bool WriteUnicodeString(IOnlineValue value)
        {
            string sValue = value.ExtendedValue as string;
            if (sValue == null)
            {
                sValue = "";
            }

            int length = ModbusUtilities.GetIndex(value.Description.DataType);

            // The length prefix is a ushort, so the capacity in characters is capped at 65535.
            if (length > ushort.MaxValue)
            {
                length = ushort.MaxValue;
            }

            // get string bytes
            byte[] unicodeBytes = Encoding.Unicode.GetBytes(sValue);

            // string is too long for the targeted payload array element (string can be read partially)
            if (unicodeBytes.Length > length * 2)
            {
                return false;
            }

            List<byte> data = new List<byte>();

            // add string length
            data.AddRange(BitConverter.GetBytes((ushort) (unicodeBytes.Length / 2)));

            // special consideration for ANSI strings compared to Unicode
            // ANSI string length is in the first index of the payload
            // Unicode string length are 2 bytes at the beginning of the payload

            // write string character bytes to the front of the payload
            data.AddRange(unicodeBytes);

            int address = this.GetByteAddress(value.Description.StartAddress);

            // In byte mode an odd start address shares its first and last word with neighbouring
            // bytes, which are read back so they keep their values.
            if (address % 2 != 0)
            {
                address--;
                data.Insert(0, this.GetByteValue(value.Description.CustomParameters, address / 2, BytePosition.High));
                data.Add(this.GetByteValue(value.Description.CustomParameters, (address + data.Count - 1) / 2, BytePosition.Low));
            }

            // convert payload byte array to need WORD write format
            ushort[] writePayload = this.ConvertToLittleEndianWordArray(data.ToArray());

            // the payload index of the targeted string variable is given as a byte (!) address and preprocessed to a WORD address (byte / 2)
            this.m_ModbusMaster.WriteMultipleRegisters((byte) this.m_ModbusConfig.SlaveId, (ushort) (address / 2), writePayload);

            return true;
        }

        /// <summary>
        /// Gets the byte value of a register by simulating WORD access on a BYTE virtual register memory.
        /// </summary>
        /// <param name="customParameters">The value's custom parameters.</param>
        /// <param name="register">The WORD register.</param>
        /// <param name="bytePosition">The byte position.</param>
        /// <returns></returns>
        private byte GetByteValue(IDictionary<string, string> customParameters, int register, BytePosition bytePosition)
        {
            // In byte mode the caller passes a word register; doubling it gives the byte address
            // that the read below halves back into the same word register.
            if (this.m_ModbusConfig.VirtualRegisterSize == VirtualRegisterSize.Byte)
            {
                register *= 2;
            }

            OnlineValue value = new OnlineValue(new OnlineValueDescription(new AddressId(register), customParameters, "WORD", 1));

            OnlineOperationResult getResult = this.GetValuesInternal(new[] { value });

            // Throws instead of returning, so a failed read of a neighbouring register aborts the
            // whole write.
            if (!getResult.IsSucceeded)
            {
                // could not read reagister -> fatal
                throw new NotSupportedException("Could not read reagister " + register + ". " + getResult.ErrorMessage);
            }

            // Assumes the read produced a ushort; the WORD data type is expected to give one.
            byte[] bytes = BitConverter.GetBytes((ushort) value.ExtendedValue);

            if (this.m_ModbusConfig.VirtualRegisterSize == VirtualRegisterSize.Word)
            {
                return bytePosition == BytePosition.Low ? bytes[0] : bytes[1];
            }

            // Both ByteOrdering branches give the same bytes: in byte mode Low means the second
            // marshalled byte and High the first.
            return m_ModbusConfig.ByteOrdering == ByteOrdering.LittleEndian
                       ? (bytePosition == BytePosition.Low ? bytes[1] : bytes[0])
                       : (bytePosition == BytePosition.Low ? bytes[1] : bytes[0]);
        }

        private bool SetCoilValue(IOnlineValue value)
        {
            bool? bitValue = this.GetBitValueAsBool(value.ExtendedValue);

            if (bitValue == null)
            {
                return false;
            }

            // The coil address is used directly as the protocol address, with no byte or word
            // conversion; the cast drops any bits above 16.
            this.m_ModbusMaster.WriteSingleCoil((byte) this.m_ModbusConfig.SlaveId, (ushort) value.Description.StartAddress, bitValue.Value);

            return true;
        }

        /// <summary>
        /// Convert payload byte array (command region array) to need WORD write format.
        /// </summary>
        /// <param name="bytes">The bytes to be converted.</param>
        /// <returns></returns>
        private ushort[] ConvertToWordArray(byte[] bytes)
        {
            List<ushort> ushorts = new List<ushort>();

            // A trailing odd byte is silently dropped, so callers must pass an even count;
            // AlignToWordRegisters and the string padding make sure of this.
            for (int i = 0; i < bytes.Length / 2; i++)
            {
                byte[] byteArray = new byte[] { bytes[i * 2], bytes[i * 2 + 1] };

                // For big-endian the pair is reversed before decoding, so the first byte becomes
                // the high byte of the register.
                if (this.m_ModbusConfig.ByteOrdering == ByteOrdering.BigEndian)
                {
                    byteArray = byteArray.Reverse().ToArray();
                }

                ushort uShort = BitConverter.ToUInt16(byteArray, 0);
                ushorts.Add(uShort);
            }

            return ushorts.ToArray();
        }

        /// <summary>
        /// Convert payload byte array (command region array) to need WORD write format.
        /// </summary>
        /// <param name="bytes">The bytes to be converted.</param>
        /// <returns></returns>
        private ushort[] ConvertToBigEndianWordArray(byte[] bytes)
        {
            List<ushort> ushorts = new List<ushort>();

            for (int i = 0; i < bytes.Length / 2; i++)
            {
                ushort uShort = BitConverter.ToUInt16(new[] { bytes[i * 2], bytes[i * 2 + 1] }.Reverse().ToArray(), 0);

                ushorts.Add(uShort);
            }

            return ushorts.ToArray();
        }

        /// <summary>
        /// Convert payload byte array (command region array) to need WORD write format.
        /// </summary>
        /// <param name="bytes">The bytes to be converted.</param>
        /// <returns></returns>
        private ushort[] ConvertToLittleEndianWordArray(byte[] bytes)
        {
            List<ushort> ushorts = new List<ushort>();

            for (int i = 0; i < bytes.Length / 2; i++)
            {
                ushort uShort = BitConverter.ToUInt16(new[] { bytes[i * 2], bytes[i * 2 + 1] }, 0);

                ushorts.Add(uShort);
            }

            return ushorts.ToArray();
        }

        /// <summary>
        /// Aligns the byte array access to a WORD access by expanding the writing byte aray
        /// to the respective needed byte address to preserve the other values of the virtual WORD registers.
        /// (e.g.: a BYTE access to address 13 leads to a 2 byte write to wordaddress 6 whith this sequence:
        /// 1) write BYTE values 12 (ignore) and 13 (write) to memory, 2) write wordvalue to wordadress 6.)
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="writingBytes">The writing bytes.</param>
        /// <returns></returns>
        private int AlignToWordRegisters(IOnlineValue value, List<byte> writingBytes)
        {
            // Returns an even byte address and makes writingBytes cover whole words by reading the
            // missing neighbouring bytes from the device first. For example a one-byte write at
            // byte address 13 starts at 12 with that byte read back in front.
            int currentAddress = this.GetByteAddress(value.Description.StartAddress);

            // odd byte address
            if (currentAddress % 2 != 0)
            {
                // move to even byte address
                currentAddress = currentAddress - 1;

                // retrieve and insert non-writing first word register byte
                byte byteValue = this.GetByteValue(value.Description.CustomParameters, currentAddress / 2, BytePosition.Low);
                writingBytes.Insert(0, byteValue);
            }

            // odd number of writing bytes
            if (writingBytes.Count % 2 != 0)
            {
                byte byteValue = this.GetByteValue(value.Description.CustomParameters, (currentAddress + writingBytes.Count + 1) / 2 - 1, BytePosition.High);

                // In word mode the padding byte goes in front instead of at the end; the resulting
                // order depends on how ConvertToWordArray packs the pairs.
                if (this.m_ModbusConfig.VirtualRegisterSize == VirtualRegisterSize.Word)
                {
                    writingBytes.Insert(0, byteValue);
                }
                else
                {
                    writingBytes.Add(byteValue);
                }
            }

            return currentAddress;
        }

        /// <summary>
        /// Reads the online value group.
        /// </summary>
        /// <param name="onlineValueGroup">The online value group.</param>
        private OnlineOperationResult ReadOnlineValueGroup(SpecificOnlineValueGroup onlineValueGroup)
        {
            OnlineOperationResult groupResult = this.ReadOnlineValueGroupInternal(onlineValueGroup);
            ReadErrorCode errorCode = (ReadErrorCode) groupResult.ErrorId;

            // A failed multi-value read that is not a connection error is retried one value at a
            // time, so a single bad address marks only its own value as bad and the others still
            // get data. Connection errors are passed up unchanged so the caller can disconnect.
            if (!groupResult.IsSucceeded && (onlineValueGroup.OnlineValues.Count > 1) && errorCode != ReadErrorCode.ConnectionError)
            {
                groupResult = OnlineOperationResult.Succeeded;

                foreach (IOnlineValue onlineValue in onlineValueGroup.OnlineValues)
                {
                    SpecificOnlineValueGroup newGroup = new SpecificOnlineValueGroup(
                        onlineValueGroup.VirtualRegisterSize,
                        onlineValueGroup.DataAreaType,
                        new List<IOnlineValue> { onlineValue });
                    OnlineOperationResult singleRead = this.ReadOnlineValueGroupInternal(newGroup);
                    if (!singleRead.IsSucceeded)
                    {
                        // The group result turns to failure once any single read fails, but the
                        // loop still reads every remaining value.
                        onlineValue.Quality = new OnlineValueQuality(false, "Error while setting bit");
                        onlineValue.ExtendedValue = null;
                        groupResult = new OnlineOperationResult("Failed to read registers");
                    }
                }
            }

            return groupResult;
        }

        private OnlineOperationResult ReadOnlineValueGroupInternal(SpecificOnlineValueGroup group)
        {
            try
            {
                // The casts to ushort drop any bits above 16, so registers beyond 65535 wrap
                // around without an error.
                ushort readStartRegister = (ushort) group.GetFirstModbusRegister();
                ushort numberOfRegisters = (ushort) group.GetRegisterCount();
                ushort[] readRegisters = null;
                bool[] readBits = null;

                switch (group.DataAreaType)
                {
                    case DataAreaType.HoldingRegister:
                        {
                            // For coil and discrete-input groups the register count is used as the
                            // number of bits to read.
                            readRegisters = this.m_ModbusMaster.ReadHoldingRegisters((byte)this.m_ModbusConfig.SlaveId, readStartRegister, numberOfRegisters);
                        }
                        break;

                    case DataAreaType.InputRegister:
                        readRegisters = this.m_ModbusMaster.ReadInputRegisters((byte)this.m_ModbusConfig.SlaveId, readStartRegister, numberOfRegisters);
                        break;

                    case DataAreaType.Coil:
                        readBits = this.m_ModbusMaster.ReadCoils((byte)this.m_ModbusConfig.SlaveId, readStartRegister, numberOfRegisters);
                        break;

                    case DataAreaType.DiscretInput:
                        readBits = this.m_ModbusMaster.ReadInputs((byte)this.m_ModbusConfig.SlaveId, readStartRegister, numberOfRegisters);
                        break;

                    default:
                        throw new NotSupportedException("Unknown type " + group.DataAreaType);
                }

                if (readBits != null)
                {
                    if (!this.ReadBitOnlineValueGroup(group, readBits))
                    {
                        return new OnlineOperationResult("Error reading bit group");
                    }

                    return OnlineOperationResult.Succeeded;
                }

                return this.ReadRegisterOnlineValueGroup(group, readRegisters);
            }
            catch (Exception ex)
            {
                ReadErrorCode errorCode = ReadErrorCode.UnknownError;
                // These exception types count as connection errors, which make GetValues
                // disconnect; any other exception only fails this group.
                if (IsConnectionError(ex))
                {
                    errorCode = ReadErrorCode.ConnectionError;
                }

                return new OnlineOperationResult(ex.Message, (int) errorCode);
            }
        }

        private static bool IsConnectionError(Exception ex)
        {
            return ex is SocketException || ex is IOException || ex is TimeoutException || ex is TaskCanceledException || ex is InvalidOperationException;
        }

        private OnlineOperationResult ReadRegisterOnlineValueGroup(SpecificOnlineValueGroup onlineValueGroup, ushort[] readRegisters)
        {
            if (readRegisters == null)
            {
                return new OnlineOperationResult("Internal error. readRegisters is null");
            }

            List<byte> buffer = new List<byte>();

            // Registers are laid out with BitConverter, which is little-endian on the usual
            // platforms, so stream offsets are byte addresses relative to dataStreamStartAddress.
            foreach (ushort readRegister in readRegisters)
            {
                buffer.AddRange(BitConverter.GetBytes(readRegister));
            }

            byte[] stream = buffer.ToArray();

            // we can use the first register from the group to request for the offset
            int dataStreamStartAddress = onlineValueGroup.GetFirstModbusRegister() * 2;

            foreach (IOnlineValue onlineValue in onlineValueGroup.OnlineValues)
            {
                try
                {
                    string dataType = onlineValue.Description.DataType;

                    // read string values from byte stream
                    if (ModbusUtilities.IsAnsiStringDataType(dataType))
                    {
                        onlineValue.ExtendedValue = this.GetAnsiStringFromByteArray(onlineValue.Description, stream, dataStreamStartAddress);
                    }
                    else if (ModbusUtilities.IsUnicodeStringDataType(dataType))
                    {
                        onlineValue.ExtendedValue = this.GetUnicodeStringFromByteArray(onlineValue.Description, stream, dataStreamStartAddress);
                    }

                    // read value arrays from byte stream
                    else if (ModbusUtilities.IsArray(dataType))
                    {
                        onlineValue.ExtendedValue = this.GetArrayFromByteArray(onlineValue.Description, stream, dataStreamStartAddress);
                    }

                    // read byte value
                    else if (ModbusUtilities.Is8BitValueByte(dataType))
                    {
                        // In word mode two bytes are taken but only the first one, the low byte of
                        // the register, is used.
                        int expectedByteCount = this.m_ModbusConfig.VirtualRegisterSize == VirtualRegisterSize.Byte ? 1 : 2;
                        byte[] extractedBytes = new byte[expectedByteCount];

                        int extractedBytesAddress = this.GetByteAddress(onlineValue.Description.StartAddress) - dataStreamStartAddress;

                        for (int i = 0; i < expectedByteCount; i++)
                        {
                            extractedBytes[i] = stream[extractedBytesAddress + i];
                        }

                        if (PlcDataTypeUtilities.GetType(dataType) == typeof (sbyte))
                        {
                            // Reinterprets the byte as signed, for example 0xFF gives -1.
                            onlineValue.ExtendedValue = unchecked((sbyte) (extractedBytes[0] & 0xFF));
                        }
                        else
                        {
                            onlineValue.ExtendedValue = extractedBytes[0];
                        }
                    }

                    // read multi byte value
                    else
                    {
                        int expectedByteCount = ModbusUtilities.GetLengthInBytes(dataType);

                        byte[] extractedBytes = new byte[expectedByteCount];

                        int extractedBytesAddress = this.GetByteAddress(onlineValue.Description.StartAddress) - dataStreamStartAddress;

                        for (int i = 0; i < expectedByteCount; i++)
                        {
                            extractedBytes[i] = stream[extractedBytesAddress + i];
                        }

                        // Swapping inside each register and then reversing the whole value
                        // (GetOrderedBytes) turns big-endian registers into machine order while
                        // keeping the register sequence. For example registers 0x1234, 0x5678 give
                        // the bytes 12 34 56 78, reversed to 78 56 34 12, which is 0x12345678.
                        if (this.m_ModbusConfig.ByteOrdering == ByteOrdering.BigEndian)
                        {
                            SwapBytesWithinRegisters(extractedBytes);
                        }

                        extractedBytes = this.GetOrderedBytes(extractedBytes).ToArray();

                        object value;

                        if (ModbusUtilities.IsBool(dataType))
                        {
                            ushort val = (ushort) FromByteArray(extractedBytes, typeof (ushort));
                            // Only the exact value 1 reads as true; any other nonzero register
                            // content reads as false.
                            value = val == 1;
                        }
                        else
                        {
                            value = FromByteArray(extractedBytes, this.GetDataType(dataType));
                        }

                        if (value != null)
                        {
                            try
                            {
                                onlineValue.ExtendedValue = value;
                            }
                            catch (Exception ex)
                            {
                                onlineValue.ExtendedValue = null;
                                onlineValue.Quality = new OnlineValueQuality(false, ex.Message);
                            }
                        }
                        else
                        {
                            onlineValue.ExtendedValue = null;
                            onlineValue.Quality = new OnlineValueQuality(false, "Could not convert data - maybe datatype issue?");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The value keeps whatever ExtendedValue it had before; only Quality marks the
                    // failure, and the group still reports success.
                    onlineValue.Quality = new OnlineValueQuality(false, "Error while retrieving data from stream: " + ex.Message);
                }
            }

            return OnlineOperationResult.Succeeded;
        }

        private object GetArrayFromByteArray(OnlineValueDescription description, byte[] littleEndianByteStream, int byteStreamOffset)
        {
            string arrayType;
            int arrayLength;
            ModbusUtilities.GetArrayInformation(description.DataType, out arrayType, out arrayLength);

            int typeSize = PlcDataTypeUtilities.GetSizeInBytes(arrayType);
            Type targetArrayItemType = PlcDataTypeUtilities.GetType(arrayType);

            int outputArrayByteSize = arrayLength * typeSize;
            // Skip and Take quietly return fewer bytes when the stream is too short, so the copy
            // loop below throws for a truncated array.
            byte[] allArrayBytes = littleEndianByteStream.Skip(this.GetByteAddress(description.StartAddress) - byteStreamOffset).Take(outputArrayByteSize).ToArray();

            // skip this step for singlular bytes (invalid bytes would be cut off otherwise leading to array length issues with bytes)
            if (typeSize != 1)
            {
                if (this.m_ModbusConfig.ByteOrdering == ByteOrdering.BigEndian)
                {
                    SwapBytesWithinRegisters(allArrayBytes);
                }
            }

            Array outputArray = Array.CreateInstance(targetArrayItemType, arrayLength);

            // create an outputArray of TypeSize array elements (convert bytes -> target array type)
            for (int i = 0; i < arrayLength; i++)
            {
                byte[] currentTypeBytes = new byte[typeSize];

                int currentTypeFirstByteAddress = typeSize * i;

                for (int j = 0; j < typeSize; j++)
                {
                    currentTypeBytes[j] = allArrayBytes[currentTypeFirstByteAddress + j];
                }

                // Each element is reversed on its own after the per-register swap, in the same way
                // as the scalar read path.
                currentTypeBytes = this.GetOrderedBytes(currentTypeBytes).ToArray();

                object value = FromByteArray(currentTypeBytes, targetArrayItemType);

                outputArray.SetValue(value, i);
            }

            return outputArray;
        }

        /// <summary>
        /// Swaps each adjacent byte pair in place to turn little-endian register words into
        /// big-endian order or back; the buffer length must be even, or the last step indexes past
        /// the end.
        /// </summary>
        private static void SwapBytesWithinRegisters(byte[] allArrayBytes)
        {
            for (int i = 0; i < allArrayBytes.Length; i += 2)
            {
                byte t = allArrayBytes[i];
                allArrayBytes[i] = allArrayBytes[i + 1];
                allArrayBytes[i + 1] = t;
            }
        }

        private IEnumerable<byte> GetOrderedBytes(IEnumerable<byte> bytes)
        {
            return this.m_ModbusConfig.ByteOrdering == ByteOrdering.BigEndian ? bytes.Reverse() : bytes;
        }

        /// <summary>
        /// Gets the virtual register byte address of the user address.
        /// </summary>
        /// <param name="userAddress">The userAddress.</param>
        /// <returns></returns>
        private int GetByteAddress(int userAddress)
        {
            // User addresses count bytes in byte mode and words in word mode, for example address
            // 7 is byte 7 or byte 14.
            return this.m_ModbusConfig.VirtualRegisterSize == VirtualRegisterSize.Byte ? userAddress : userAddress * 2;
        }

        private bool ReadBitOnlineValueGroup(SpecificOnlineValueGroup group, bool[] readBits)
        {
            if (readBits == null)
            {
                return false;
            }

            int firstModbusAddress = group.GetFirstModbusRegister();
            for (int i = 0; i < group.OnlineValues.Count; i++)
            {
                int relativeBit = group.OnlineValues[i].Description.StartAddress - firstModbusAddress;
                // A value beyond the bits actually read fails the whole bit group; values before
                // it may already be set.
                if (relativeBit >= readBits.Length)
                {
                    return false;
                }

                group.OnlineValues[i].ExtendedValue = readBits[relativeBit];
            }

            return true;
        }

        private void UpdateIsConnected(bool isConnected)
        {
            // The event fires only when the state really changes, so repeated disconnects raise it
            // once. It is raised on the calling thread, often while m_SyncObject is held.
            bool change = this.m_IsConnected != isConnected;

            this.m_IsConnected = isConnected;

            var isConnectedChanged = this.IsConnectedChanged;

            if (change)
            {
                isConnectedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void CreateModbusMaster()
        {
             lock (this.m_SyncObject)
             {
                if (this.m_ModbusConfig.TcpClientConfig != null)
                {
                    this.m_TcpClient = new TcpClient();
                    this.m_TcpClient.ReceiveTimeout = this.m_ModbusConfig.TcpClientConfig.TimeoutInMilliseconds;
                    this.m_TcpClient.SendTimeout = this.m_ModbusConfig.TcpClientConfig.TimeoutInMilliseconds;
                    // Keep-alive lets the operating system notice a dead peer, which the
                    // TcpClient.Connected checks rely on.
                    this.m_TcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);

                    using (var awaitHelper = new AwaitWithoutSynchronizationContextHelper())
                    {
                        var task = this.m_TcpClient.ConnectAsync(this.m_ModbusConfig.TcpClientConfig.IpAddress, this.m_ModbusConfig.TcpClientConfig.TcpPort);

                        // Waits at most the configured timeout; if the connect has not finished by
                        // then, Connected is still false and the throw below reports a timeout.
                        awaitHelper.Await(task, this.m_ModbusConfig.TcpClientConfig.TimeoutInMilliseconds);

                        if (!this.m_TcpClient.Connected)
                        {
                            throw new TimeoutException("Could not connect within specified time");
                        }
                    }

                    this.m_ModbusMaster = ModbusIpMaster.CreateIp(this.m_TcpClient);

                    return;
                }

                // Without a TCP configuration a serial configuration is required; a missing one
                // throws here and Connect reports the failure.
                SerialPortConfig serialPortConfig = this.m_ModbusConfig.SerialPortConfig;

                this.m_SerialPort = new SerialPort(serialPortConfig.PortName);
                this.m_SerialPort.BaudRate = ModbusUtilities.GetBaudRate(serialPortConfig.BaudRate);
                this.m_SerialPort.DataBits = serialPortConfig.Databits;
                this.m_SerialPort.Parity = serialPortConfig.Parity;
                this.m_SerialPort.StopBits = serialPortConfig.StopBits;
                this.m_SerialPort.ReadTimeout = this.m_ModbusConfig.SerialPortConfig.TimeoutInMilliseconds;
                this.m_SerialPort.WriteTimeout = this.m_ModbusConfig.SerialPortConfig.TimeoutInMilliseconds;

                this.m_SerialPort.Open();

                this.m_ModbusMaster = ModbusSerialMaster.CreateRtu(new SerialPortAdapter(this.m_SerialPort));
             }
        }

        /// <summary>
        /// Is the underlying communication socket (if existing) currently configured and connected
        /// </summary>
        /// <returns>true if socket is connected</returns>
        private bool IsSocketConnected()
        {
             lock (this.m_SyncObject)
             {
                if (this.m_TcpClient != null)
                {
                    return this.m_TcpClient.Connected;
                }

                // Serial connections have no socket state and always count as connected.
                return true;
             }
        }

        private IEnumerable<SpecificOnlineValueGroup> GetGroupsByDataModelType(IEnumerable<IOnlineValue> values)
        {
            Dictionary<DataAreaType, SpecificOnlineValueGroup> eGroups = new Dictionary<DataAreaType, SpecificOnlineValueGroup>();
            foreach (IOnlineValue itValue in values)
            {
                DataAreaType type = this.GetDataAreaType(itValue.Description.CustomParameters);

                // no entry for the actual type found, creating new
                if (!eGroups.TryGetValue(type, out SpecificOnlineValueGroup group))
                {
                    group = new SpecificOnlineValueGroup(this.m_ModbusConfig.VirtualRegisterSize, type);
                    eGroups.Add(type, group);
                }

                // entry found, add item to registered list
                group.OnlineValues.Add(itValue);
            }

            return eGroups.Values;
        }

        private DataAreaType GetDataAreaType(IDictionary<string, string> customParameters)
        {
            if (customParameters != null)
            {
                string dataAreaType = null;

                if (customParameters.TryGetValue("dataAreaType", out dataAreaType))
                {
                    // Enum.Parse is case-sensitive here, and an unknown name throws; a missing
                    // parameter throws NotSupportedException, so every value must carry a
                    // dataAreaType.
                    return (DataAreaType) Enum.Parse(typeof (DataAreaType), dataAreaType);
                }
            }

            throw new NotSupportedException();
        }

        private IEnumerable<SpecificOnlineValueGroup> SplitGroupsBySize(IEnumerable<SpecificOnlineValueGroup> groups)
        {
            // in multi-bit telegrams there is a maximum of 0x7F word registers allowed for a request
            // see Modbus Messaging Implementation Guide, doc id PI_MBUS_300.pdf
            // ATTENTION: I was able to see this limit exceeded on o ILC1x1 PLC - It responded with an MCU core crash.
            // Modbus Messaging Implementation Guide specifies 0x7D but the limit on ILC1x1 is 0x64? ambiguous specification...

            List<SpecificOnlineValueGroup> splittedGroups = new List<SpecificOnlineValueGroup>();

            foreach (SpecificOnlineValueGroup group in groups)
            {
                IEnumerable<SpecificOnlineValueGroup> splits = this.SplitGroupBySize(group);
                splittedGroups.AddRange(splits);
            }

            return splittedGroups;
        }

        /// <summary>
        /// Splits groups that are too big for modbus.
        /// </summary>
        /// <param name="group">The group.</param>
        private IEnumerable<SpecificOnlineValueGroup> SplitGroupBySize(SpecificOnlineValueGroup group)
        {
            int minRegister = -1;
            int maxRegister = -1;

            // A request never spans more than 101 registers (0x64 + 1); a value that would push
            // the span from the first register of the current sublist past this starts a new
            // sublist.
            const int RegisterLimit = 0x64 + 1;
            List<List<IOnlineValue>> sublists = new List<List<IOnlineValue>>();
            List<IOnlineValue> sublist = new List<IOnlineValue>();

            // Values are expected in ascending address order, as GetValuesInternal sorts them
            // first; unsorted input would make minRegister stale and let the span check split at
            // the wrong places.
            foreach (IOnlineValue value in group.OnlineValues)
            {
                if (minRegister < 0)
                {
                    minRegister = ModbusUtilities.GetModbusAddress(value.Description.StartAddress, this.m_ModbusConfig.VirtualRegisterSize);
                    maxRegister = minRegister;
                }

                int nextMaxRegister = ModbusUtilities.GetModbusAddress(value.Description.StartAddress, this.m_ModbusConfig.VirtualRegisterSize) + (ModbusUtilities.GetNumberOfRegisters(ModbusUtilities.GetLengthInBytes(value.Description.DataType)) - 1);

                if (nextMaxRegister > maxRegister)
                {
                    maxRegister = nextMaxRegister;
                }

                // in case this value is too far away from the sublist range
                if (maxRegister - minRegister + 1 > RegisterLimit)
                {
                    // The first value always falls inside the limit, so the sublist being closed
                    // here is never empty.
                    sublists.Add(sublist);
                    sublist = new List<IOnlineValue>();

                    // retrieve this value inside the new sublist
                    minRegister = ModbusUtilities.GetModbusAddress(value.Description.StartAddress, this.m_ModbusConfig.VirtualRegisterSize);
                    maxRegister = minRegister;
                    sublist.Add(value);
                }
                else
                {
                    sublist.Add(value);
                }
            }

            // Only a non-empty trailing sublist is added, so an empty group yields no groups. A
            // value that itself exceeds the limit still ends up alone in a sublist of its own.
            if (sublist.Count > 0)
            {
                sublists.Add(sublist);
            }

            List<SpecificOnlineValueGroup> groups = new List<SpecificOnlineValueGroup>();

            foreach (List<IOnlineValue> list in sublists)
            {
                groups.Add(new SpecificOnlineValueGroup(this.m_ModbusConfig.VirtualRegisterSize, group.DataAreaType, list));
            }

            return groups;
        }

        private Type GetDataType(string dataType)
        {
            return PlcDataTypeUtilities.GetType(dataType);
        }

        /// <summary>
        /// Creates the READ or WRITE register payload bytes using Marshalling / Interop services.
        /// </summary>
        /// <param name="rawData">The raw data.</param>
        /// <param name="anyType">Type of the any.</param>
        /// <returns></returns>
        public static object FromByteArray(byte[] rawData, Type anyType)
        {
            // http://stackoverflow.com/questions/3040147/array-to-structure

            try
            {
                // Marshal.SizeOf gives the unmanaged size, for example 4 for float; extra input
                // bytes are ignored and a short buffer returns null.
                int length = Marshal.SizeOf(anyType);

                if (length > rawData.Length)
                {
                    return null;
                }

                IntPtr ptr = Marshal.AllocHGlobal(length);
                Marshal.Copy(rawData, 0, ptr, length);
                object result = Marshal.PtrToStructure(ptr, anyType);
                // Any exception between allocation and free is swallowed by the catch and returns
                // null instead of the value.
                Marshal.FreeHGlobal(ptr);

                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Converts the specified object value to byte array using Marshalling / Interop services.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static byte[] ToByteArray(object value)
        {
            // Works only for blittable value types; a string or reference type makes Marshal
            // throw.
            byte[] buffer = new byte[Marshal.SizeOf(value)];

            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
            handle.Free();

            return buffer;
        }

        /// <summary>
        /// Determines the ANSI string value starting at the specified <paramref name="littleEndianByteStreamOffset"/>.
        /// </summary>
        /// <param name="description">The value description.</param>
        /// <param name="byteStream">The byte stream.</param>
        /// <param name="littleEndianByteStreamOffset">The byte offset.</param>
        /// <returns></returns>
        private string GetAnsiStringFromByteArray(OnlineValueDescription description, byte[] byteStream, int littleEndianByteStreamOffset)
        {
            int stringByteAddress = this.GetByteAddress(description.StartAddress);

            // 1st byte holds the actual string length
            int stringCharLength = byteStream[stringByteAddress - littleEndianByteStreamOffset];

            if (stringCharLength == 0)
            {
                return "";
            }

            // the firt string character is located at stringStartAddress + 1 (string length element appears before)
            int first = 1 + stringByteAddress - littleEndianByteStreamOffset;
            int last = first + (stringCharLength - 1);

            // clip to maximum payload length container
            if (last > byteStream.Length - 1)
            {
                last = byteStream.Length - 1;
            }

            // includes the length byte in front of the characters
            int expectedCharByteLength = last - first + 2;

            if (this.m_ModbusConfig.VirtualRegisterSize == VirtualRegisterSize.Word)
            {
                // Rounded up to whole registers so the swap below always works on byte pairs.
                if (expectedCharByteLength % 2 != 0)
                {
                    expectedCharByteLength++;
                }
            }

            // get all bytes of the string at once
            byte[] extractedByteArray = byteStream.Skip(first - 1).Take(expectedCharByteLength).ToArray();

            if (this.m_ModbusConfig.VirtualRegisterSize == VirtualRegisterSize.Word)
            {
                SwapBytesWithinRegisters(extractedByteArray);
            }

            byte stringLength = extractedByteArray[0];
            // The length is cut to the bytes actually present, for example a length byte of 10
            // with 6 bytes read gives 5 characters.
            if (stringLength > extractedByteArray.Length - 1)
            {
                stringLength = (byte) Math.Min(255, extractedByteArray.Length - 1);
            }

            return new string(Encoding.Default.GetChars(extractedByteArray.ToArray(), 1, stringLength));
        }

        /// <summary>
        /// Determines the Unicode string value starting at the specified <paramref name="littleEndianByteStreamOffset"/>.
        /// </summary>
        /// <param name="description">The value description.</param>
        /// <param name="byteStream">The byte stream.</param>
        /// <param name="littleEndianByteStreamOffset">The byte offset.</param>
        /// <returns></returns>
        private string GetUnicodeStringFromByteArray(OnlineValueDescription description, byte[] byteStream, int littleEndianByteStreamOffset)
        {
            int stringByteAddress = this.GetByteAddress(description.StartAddress);
            int type = ModbusUtilities.GetIndex(description.DataType);

            // 2 byte length + length * 2 byte unlimeted chars
            int numberOfBytes = (type + 1) * 2;

            // read all
            byte[] stringBytes = byteStream.Skip(stringByteAddress - littleEndianByteStreamOffset).Take(numberOfBytes).ToArray();

            // first 2 bytes are count
            ushort numberOfValidBytes = BitConverter.ToUInt16(stringBytes, 0);

            if (numberOfValidBytes == 0)
            {
                return "";
            }

            // A count above the declared capacity throws, so that value is marked bad instead of
            // being read past its area.
            if (numberOfValidBytes > type)
            {
                throw new NotSupportedException("Wrong length in input");
            }

            return Encoding.Unicode.GetString(stringBytes, 2, numberOfValidBytes * 2);
        }

        /// <summary>
        /// Executes the PLC call with retry.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="values">The values.</param>
        /// <returns>OnlineOperationResult</returns>
        private OnlineOperationResult ExecutePlcCallWithRetry(PlcCall method, IEnumerable<IOnlineValue> values)
        {
            // Locks on the instance itself, not m_SyncObject, so it does not serialize against
            // reads; the work inside takes m_SyncObject.
            lock (this)
            {
                if (!this.IsConnected)
                {
                    return new OnlineOperationResult("Not connected");
                }

                // retry the operation on failure
                for (int i = 0; i < m_MaxRetriesBeforeDisconnect; i++)
                {
                    OnlineOperationResult result;

                    try
                    {
                        result = method(values);
                    }
                    catch (Exception ex)
                    {
                        result = new OnlineOperationResult(ex.Message);
                    }

                    if (result.IsSucceeded)
                    {
                        return OnlineOperationResult.Succeeded;
                    }

                    if (!this.IsSocketConnected())
                    {
                        break;
                    }

                    // A failure that is not a connection error, such as a value that does not
                    // fit its data type, is returned as it is and keeps the connection.
                    if (result.ErrorId != (int) ReadErrorCode.ConnectionError)
                    {
                        return result;
                    }
                }

                // Reached on a connection error after all tries or on a lost socket, which ends
                // the connection.
                this.Disconnect();
                return new OnlineOperationResult("Failed even after retries");
            }
        }

        private int GetRegisterSizeInBytes()
        {
            return this.m_ModbusConfig.VirtualRegisterSize == VirtualRegisterSize.Byte ? 1 : 2;
        }

        #region SerialPortAdapter

        /// <summary>
        /// Adapts SerialPort to the NModbus4 stream interface for RTU mode; disposing it also
        /// disposes the port.
        /// </summary>
        public class SerialPortAdapter : IStreamResource
        {
            private const string NewLine = "\r\n";

            private SerialPort _serialPort;

            public SerialPortAdapter(SerialPort serialPort)
            {
                _serialPort = serialPort;
                _serialPort.NewLine = NewLine;
            }

            public int InfiniteTimeout => Timeout.Infinite;

            public int ReadTimeout
            {
                get { return _serialPort.ReadTimeout; }
                set { _serialPort.ReadTimeout = value; }
            }

            public int WriteTimeout
            {
                get { return _serialPort.WriteTimeout; }
                set { _serialPort.WriteTimeout = value; }
            }

            public void DiscardInBuffer()
            {
                _serialPort.DiscardInBuffer();
            }

            public int Read(byte[] buffer, int offset, int count)
            {
                return _serialPort.Read(buffer, offset, count);
            }

            public void Write(byte[] buffer, int offset, int count)
            {
                _serialPort.Write(buffer, offset, count);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _serialPort?.Dispose();
                    _serialPort = null;
                }
            }
        }

        #endregion

        public enum ReadErrorCode
        {
            None,

            ConnectionError,

            UnknownError
        }
    }
}
