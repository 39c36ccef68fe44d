/*
 * Reads and writes controller registers for HMI online values through the Jet32 interop API, using
 * integer, float, bit, string and array access. Connect settles on a controller config, loading it
 * from a file and possibly probing alternatives over Ethernet, then opens a serial or Ethernet
 * link. It keeps the returned handle in m_JetterHandle, and every register call uses that handle
 * under m_SyncObject. GetValues and SetValues split requests into strings, arrays, REAL and other
 * values, group the sorted registers into blocks and use single-register calls for lone values.
 * Each low-level call passes its result to ReconnectIfFailed, which on a zero result can drop the
 * handle, reconnect and raise IsConnectedChanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Jetter.Jet64DotNet;
using TalbeTor.HmiScreen.Online.Communication;

namespace TalbeTor.HmiScreen.Online.Jet64Access
{
    /// <summary>
    /// Each instance owns at most one open Jet32 handle, and Dispose closes it if it is connected.
    /// </summary>
    public sealed class JetterAccess : IOnlineAccessDriver, IOnlineAccess, IMultiDriverInstancesSupport, IServiceProvider, IDisposable
    {
        /// <summary>
        /// Handle filled by Jet32ConnectExW through a ref argument; 0 means no open connection and
        /// is restored after each Jet32Disconnect.
        /// </summary>
        int m_JetterHandle;
        /// <summary>
        /// Lock around the handle and every Jet32 call. It is created by the parameterless
        /// constructor, which the config constructor chains to, so it is set for every instance.
        /// </summary>
        object m_SyncObject;
        /// <summary>
        /// Volatile so that IsConnected and the unlocked checks at the start of GetValues,
        /// SetValues and the register methods see the latest value without taking the lock.
        /// </summary>
        private volatile bool m_IsConnected;
        /// <summary>
        /// COM port name chosen by Connect; ReconnectIfFailed reuses it instead of searching again.
        /// </summary>
        private string m_UsedInterface;
        /// <summary>
        /// Baud rate that worked during Connect, or 0 if no serial attempt succeeded.
        /// </summary>
        private int m_UsedBaudRate;
        /// <summary>
        /// Set by the constructor or by Connect. GetValues, ReconnectIfFailed and the connect
        /// helpers all dereference it, so it must be set before values are read, written or
        /// reconnected.
        /// </summary>
        private JetterControllerConfig m_ControllerConfig;
        /// <summary>
        /// Stored by Initialize and used only when Connect finds no config yet.
        /// </summary>
        private string m_CustomConfigFileName;
        /// <summary>
        /// Copied from the config on each Connect; it is the largest address gap allowed between
        /// neighbouring registers inside one read block.
        /// </summary>
        private int m_MaxDistanceOfAdjacentRegistersWithinReadBlock;

        /// <summary>
        /// Raised only through UpdateIsConnected, that is from ReconnectIfFailed. Connect and
        /// Disconnect set m_IsConnected directly and do not raise it.
        /// </summary>
        public event System.EventHandler IsConnectedChanged;

        public JetterAccess()
        {
            m_SyncObject = new object();
        }

        public JetterAccess(JetterControllerConfig config)
            : this()
        {
            m_ControllerConfig = config;
        }

        /// <summary>
        /// Disconnect takes the same lock again, which works because Monitor locks are reentrant on
        /// the owning thread.
        /// </summary>
        public void Dispose()
        {
            lock (m_SyncObject)
            {
                if (m_IsConnected)
                {
                    Disconnect();
                }
            }
        }

        /// <summary>
        /// Returns this instance for any type it is assignable to. For IOnlineAccessDescription it
        /// returns a new description naming the five data types this driver handles. Any other type
        /// gives null.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException(nameof(serviceType));
            }

            if (serviceType.IsInstanceOfType(this))
            {
                return this;
            }

            if (serviceType == typeof(IOnlineAccessDescription))
            {
                return new OnlineAccessDescription(null, false, new[] { "DINT", "DWORD", "REAL", "STRING", "BOOL" });
            }

            return null;
        }


        /// <summary>
        /// Works under the lock. When both interfaces are configured, serial wins over Ethernet.
        /// With neither, connected stays false and a failed result is returned rather than an
        /// exception.
        /// </summary>
        public OnlineOperationResult Connect()
        {
            lock (m_SyncObject)
            {
                if (m_ControllerConfig == null)
                {
                    m_ControllerConfig = GetBestJetterConfigFile(m_CustomConfigFileName);
                }

                // Refreshed on every Connect, so a config supplied through the constructor also
                // sets the read block gap.
                m_MaxDistanceOfAdjacentRegistersWithinReadBlock = m_ControllerConfig.MaxDistanceOfAdjacentRegistersWithinReadBlock;

                bool connected = false;
                if (m_ControllerConfig.SerialInterface != null)
                {
                    // "auto" is matched case-insensitively and probes COM1 through COM10 in that
                    // order, stopping at the first port that answers at any tried baud rate.
                    if (m_ControllerConfig.SerialInterface.InterfaceName.ToLower(CultureInfo.InvariantCulture) == "auto")
                    {
                        for (int i = 1; i <= 10; i++)
                        {
                            string port = "COM" + i.ToString(CultureInfo.InvariantCulture);

                            // TrySerialConnect resets the handle to 0 before each attempt. If
                            // every port fails, m_UsedInterface keeps its earlier value, which is
                            // null on a first Connect.
                            connected = TrySerialConnect(port, out m_UsedBaudRate, ref m_JetterHandle);
                            if (connected)
                            {
                                m_UsedInterface = port;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Stored before the attempt, so ReconnectIfFailed has a port to retry even
                        // if this first connect fails.
                        m_UsedInterface = m_ControllerConfig.SerialInterface.InterfaceName;
                        connected = TrySerialConnect(m_ControllerConfig.SerialInterface.InterfaceName, out m_UsedBaudRate, ref m_JetterHandle);
                    }
                }
                
                else if (m_ControllerConfig.EthernetInterface != null)
                {
                    connected = TryEthernetConnect(ref m_JetterHandle);
                }

                if (connected)
                {
                    // Set directly, so no IsConnectedChanged event is raised for a manual connect.
                    m_IsConnected = true;

                    return OnlineOperationResult.Succeeded;
                }

                // A failure is reported through the result and the trace, and m_IsConnected is
                // left as it was.
                Trace.WriteLine("Connect failed");

                return new OnlineOperationResult("Connect failed", 0);
            }
        }

        /// <summary>
        /// Always returns success. When not connected nothing is called. Zeroing the handle keeps
        /// ReconnectIfFailed from disconnecting it a second time.
        /// </summary>
        public OnlineOperationResult Disconnect()
        {
            lock (m_SyncObject)
            {
                if (m_IsConnected)
                {
                    System.Diagnostics.Trace.WriteLine("Calling Jet32Disconnect...");

                    Jet32.Jet32Disconnect(m_JetterHandle);
                    m_JetterHandle = 0;
                    m_IsConnected = false;
                }
            }

            return OnlineOperationResult.Succeeded;
        }

        public bool IsConnected
        {
            get
            {
                return m_IsConnected;
            }
        }

        /// <summary>
        /// Unlike the register methods, this does not check m_IsConnected and does not trigger a
        /// reconnect. It returns null when the call reports failure or throws.
        /// </summary>
        public string GetString(int startRegister)
        {
            try
            {
                StringBuilder stringContent = new StringBuilder(260);
                // Buffer length passed by reference to the call; it must match the StringBuilder
                // capacity above.
                int maxLength = 260;
                lock (m_SyncObject)
                {
                    // The Jet32 call returns nonzero on success, and Convert.ToBoolean turns that
                    // into true.
                    if (Convert.ToBoolean(Jet32.Jet32GetStringEx2W(m_JetterHandle, (uint)startRegister, 0, Convert.ToInt32(false), 0, stringContent, ref maxLength)))
                    {
                        return stringContent.ToString();
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// A null value is written as an empty string. Returns false when the call reports failure
        /// or throws.
        /// </summary>
        public bool SetString(int startRegister, string newValue)
        {
            try
            {
                if (newValue == null)
                {
                    newValue = string.Empty;
                }

                lock (m_SyncObject)
                {
                    if (Convert.ToBoolean(Jet32.Jet32SetStringExW(m_JetterHandle, (uint)startRegister, 0, Convert.ToInt32(false), 0, newValue)))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Results land in each value's ExtendedValue, and the method returns Succeeded even when
        /// reads fail. A non-string value whose read fails keeps its previous ExtendedValue, while
        /// failed string and array reads set it to null.
        /// </summary>
        public OnlineOperationResult GetValues(IEnumerable<IOnlineValue> values)
        {
            // Count() enumerates the sequence, and the Where calls below enumerate it again, so it
            // should be a repeatable collection.
            if (values == null || values.Count() == 0)
            {
                return OnlineOperationResult.Succeeded;
            }

            // When reconnect is allowed, reading goes ahead while disconnected so that the
            // register calls reach ReconnectIfFailed and attempt a reconnect.
            if (!m_IsConnected && m_ControllerConfig.DisableReconnect)
            {
                return new OnlineOperationResult("Not connected", 0);
            }

            // Stings will be processed in separate loops
            List<IOnlineValue> nonStringValues = values.Where(a => a.Description.DataType != "STRING").ToList();
            List<IOnlineValue> stringValues = values.Where(a => a.Description.DataType == "STRING").ToList();
            // Array values are not removed from nonStringValues. Their start register is read once
            // as a scalar, then the whole range is read again as an array below.
            List<IOnlineValue> arrayValues = values.Where(a => IsArray(a.Description)).ToList();

            // A lone non-string value skips ordering and grouping. Its result is ignored, like
            // every read result in this method.
            if (nonStringValues.Count == 1)
            {
                GetSingleValue(nonStringValues.First());
            }
            else
            {
                // The grouping below depends on this order, because it only compares each address
                // with the address just before it.
                List<IOnlineValue> orderedValues = OnlineUtilities.GetOrderedOnlineValues(nonStringValues).ToList();
                List<IOnlineValue> floatValues = new List<IOnlineValue>(orderedValues.Count);
                List<IOnlineValue> intValues = new List<IOnlineValue>(orderedValues.Count);

                foreach (IOnlineValue value in orderedValues)
                {
                    // REAL values go through the float block calls. All other types, including
                    // DINT, DWORD, BOOL and bit values, are read as Int32 and converted per data
                    // type afterwards.
                    if (value.Description.DataType == "REAL")
                    {
                        floatValues.Add(value);
                    }
                    else
                    {
                        intValues.Add(value);
                    }
                }

                // The integer and float passes are independent: a failure in one does not skip the
                // other.
                GetBlockValues(intValues, false);
                GetBlockValues(floatValues, true);
            }

            foreach (IOnlineValue value in stringValues)
            {
                // Each string is read with its own call; strings are never grouped.
                value.ExtendedValue = GetString(value.Description.StartAddress);
            }

            foreach (IOnlineValue value in arrayValues)
            {
                value.ExtendedValue = GetArray(value.Description.StartAddress, GetArrayCount(value.Description));
            }

            return OnlineOperationResult.Succeeded;
        }

        /// <summary>
        /// Splits sorted values into gap-limited groups and uses a single-register read for
        /// one-member groups. It stops at the first failed group, leaving later groups unread, and
        /// returns true for empty input.
        /// </summary>
        private bool GetBlockValues(IEnumerable<IOnlineValue> sortedValues, bool areFloatValues)
        {
            if (!sortedValues.Any())
            {
                return true;
            }

            bool result = false;
            foreach (OnlineValueGroup group in GetOnlineValueGroupsForRead(sortedValues, m_MaxDistanceOfAdjacentRegistersWithinReadBlock))
            {
                if (group.ContainingOnlineValues.Count == 1)
                {
                    result = GetSingleValue(group.ContainingOnlineValues.First());
                }
                else
                {
                    result = GetBlockValues(group, areFloatValues);
                }

                if (!result)
                {
                    break;
                }
            }

            return result;
        }

        private int[] GetArray(int startAddress, int arrayCount)
        {
            int[] values;
            // An array count of 0, for example from a parameter that does not parse, would give an
            // end before the start, so no block read is made and null is returned.
            if (arrayCount <= 0)
            {
                return null;
            }
            // Reads arrayCount consecutive Int32 registers; for example start 100 with count 4
            // reads registers 100 to 103. The raw integers are returned without per-type
            // conversion.
            if (GetRegisterBlockInt32(startAddress, startAddress + arrayCount - 1, out values))
            {
                return values;
            }
            return null;
        }


        /// <summary>
        /// Only the presence of the key is checked here; its value is parsed later by
        /// GetArrayCount.
        /// </summary>
        bool IsArray(OnlineValueDescription description)
        {
            return description.CustomParameters != null && description.CustomParameters.ContainsKey("ArrayCount");
        }

        /// <summary>
        /// Returns 0 when the parameters are null, the key is missing (the KeyNotFoundException is
        /// swallowed) or the value is not an integer. GetArray then returns null.
        /// </summary>
        int GetArrayCount(OnlineValueDescription description)
        {
            try
            {
                if (description.CustomParameters != null)
                {
                    return int.Parse(description.CustomParameters["ArrayCount"], CultureInfo.InvariantCulture);
                }
            }
            catch (Exception)
            {
            }

            return 0;
        }

        /// <summary>
        /// Unlike GetValues, this refuses whenever not connected, whether or not reconnect is
        /// enabled.
        /// </summary>
        public OnlineOperationResult SetValues(IEnumerable<IOnlineValue> values)
        {
            bool writeResult = true;

            if (values == null || values.Count() == 0)
            {
                return OnlineOperationResult.Succeeded;
            }

            if (!m_IsConnected)
            {
                return new OnlineOperationResult("Not connected", 0);
            }

            // Stings will be processed in separate loops
            List<IOnlineValue> nonStringValues = values.Where(a => a.Description.DataType != "STRING").ToList();
            List<IOnlineValue> stringValues = values.Where(a => a.Description.DataType == "STRING").ToList();

            // Only this lone-value path stores its result in writeResult. A failed block returns
            // at once, and string write results are ignored.
            if (nonStringValues.Count() == 1)
            {
                writeResult = SetSingleValue(nonStringValues.First()) ;
            }
            else
            {
                List<IOnlineValue> orderedValues = OnlineUtilities.GetOrderedOnlineValues(nonStringValues).ToList();
                List<IOnlineValue> floatValues = new List<IOnlineValue>(orderedValues.Count);
                List<IOnlineValue> intValues = new List<IOnlineValue>(orderedValues.Count);

                foreach (IOnlineValue value in orderedValues)
                {
                    if (value.Description.DataType == "REAL")
                    {
                        floatValues.Add(value);
                    }
                    else
                    {
                        intValues.Add(value);
                    }
                }

                // Integer blocks are written before float blocks. If the integer pass fails, no
                // float or string values are written.
                if (!SetBlockValues(intValues, false))
                {
                    return new OnlineOperationResult("Errors whihle writing", 0);
                }

                if (!SetBlockValues(floatValues, true))
                {
                    return new OnlineOperationResult("Errors whihle writing", 0);
                }
            }

            foreach (IOnlineValue value in stringValues)
            {
                // ExtendedValue must be a string or null, since SetString writes null as empty;
                // any other type throws InvalidCastException here, and it is not caught.
                SetString(value.Description.StartAddress, (string)value.ExtendedValue);
            }

            if (!writeResult)
            {
                return new OnlineOperationResult("Write failed", 0);
            }

            return OnlineOperationResult.Succeeded;
        }

        /// <summary>
        /// SetBlockValuesInt32 and SetBlockValuesFloat write one register per value starting at
        /// MinRegister. Each multi-value group therefore has to hold values at consecutive
        /// addresses. The method stops at the first failed group and returns true for an empty
        /// input.
        /// </summary>
        private bool SetBlockValues(IEnumerable<IOnlineValue> sortedValues, bool areFloatValues)
        {
            foreach (OnlineValueGroup group in OnlineUtilities.GetAdjacentBlocks(sortedValues))
            {
                bool groupResult;
                if (group.ContainingOnlineValues.Count() == 1)
                {
                    // Lone values go through SetSingleValue, which handles bit values with a
                    // read-modify-write.
                    groupResult = SetSingleValue(group.ContainingOnlineValues.First());
                }
                else if (areFloatValues)
                {
                    groupResult = SetBlockValuesFloat(group);
                }
                else
                {
                    groupResult = SetBlockValuesInt32(group);
                }

                if (!groupResult)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only stores the name. It has an effect only if Connect runs later with no config set.
        /// </summary>
        public void Initialize(string param)
        {
            m_CustomConfigFileName = param;
        }

        /// <summary>
        /// When disconnected, ReconnectIfFailed(0) attempts a reconnect, but this call still
        /// returns false, so the caller has to try again. Only a native result of 1 counts as
        /// success.
        /// </summary>
        bool GetRegisterValueInt32(int registerNumber, out int value)
        {
            if (!m_IsConnected)
            {
                ReconnectIfFailed(0);

                value = 0;

                return false;
            }

            lock (m_SyncObject)
            {
                value = 0;
                int result = Jet32.Jet32GetRegister(m_JetterHandle, (uint)registerNumber, ref value);

                ReconnectIfFailed(result);

                return (result == 1);
            }
        }

        /// <summary>
        /// Same connection handling as GetRegisterValueInt32, using the float read call.
        /// </summary>
        bool GetRegisterValueFloat(int registerNumber, out float value)
        {
            if (!m_IsConnected)
            {
                ReconnectIfFailed(0);

                value = 0;

                return false;
            }

            lock (m_SyncObject)
            {
                value = 0;
                int result = Jet32.Jet32GetFloatRegister(m_JetterHandle, (uint)registerNumber, ref value);

                ReconnectIfFailed(result);

                return (result == 1);
            }
        }

        /// <summary>
        /// The count comes from an inclusive range: 100 to 103 gives 4. ref values[0] lets the
        /// native call fill the managed array in place. endRegister must be at least startRegister,
        /// or the array size or the values[0] index fails.
        /// </summary>
        bool GetRegisterBlockInt32(int startRegister, int endRegister, out int[] values)
        {
            int count = endRegister - startRegister + 1;

            if (!m_IsConnected)
            {
                ReconnectIfFailed(0);

                values = new int[count];

                return false;
            }

            lock (m_SyncObject)
            {
                values = new int[count];
                int result = Jet32.Jet32GetRegisterBlock(m_JetterHandle, count, 1, (uint)startRegister, ref values[0]);

                ReconnectIfFailed(result);

                return (result == 1);
            }
        }

        /// <summary>
        /// Float counterpart of GetRegisterBlockInt32, with the same inclusive count and in-place
        /// fill.
        /// </summary>
        bool GetRegisterBlockFloat(int startRegister, int endRegister, out float[] values)
        {
            int count = endRegister - startRegister + 1;

            if (!m_IsConnected)
            {
                ReconnectIfFailed(0);

                values = new float[count];

                return false;
            }

            lock (m_SyncObject)
            {
                values = new float[count];
                int result = Jet32.Jet32GetFloatRegisterBlock(m_JetterHandle, count, 1, (uint)startRegister, ref values[0]);

                ReconnectIfFailed(result);

                return (result == 1);
            }
        }

        // Write single value -> floats need a different call
        bool SetRegisterValue(int register, object extendedValue)
        {
            if (!m_IsConnected)
            {
                ReconnectIfFailed(0);

                return false;
            }

            lock (m_SyncObject)
            {
                int result;
                // A boxed float uses the float write. Anything else goes through GetInt32Value,
                // which throws NotSupportedException for unsupported types; the lock statement
                // still releases the lock.
                if (extendedValue is float)
                {
                    float newValue = (float)extendedValue;

                    result = Jet32.Jet32SetFloatRegister(m_JetterHandle, (uint)register, newValue);
                    TraceSetRegisterFloat(register, newValue);
                }
                else
                {
                    int newValue = GetInt32Value(extendedValue);

                    result = Jet32.Jet32SetRegister(m_JetterHandle, (uint)register, newValue);
                    TraceSetRegister(register, newValue);
                }

                ReconnectIfFailed(result);

                return result == 1;
            }

        }

        // Write single bit -> Jet32 has no call for that, so read/write the complete value
        bool SetRegisterValue(int register, int bit, bool value)
        {
            if (!m_IsConnected)
            {
                ReconnectIfFailed(0);

                return false;
            }

            lock (m_SyncObject)
            {
                int result = 0;
                int oldValue = 0;
                int newValue = 0;

                // The nested read and write take m_SyncObject again, which is reentrant. Holding
                // it across both keeps other threads from changing the register between the read
                // and the write.
                if (GetRegisterValueInt32(register, out oldValue))
                {
                    if (value)
                    {
                        newValue = OnlineUtilities.SetBit(oldValue, bit);
                    }
                    else
                    {
                        newValue = OnlineUtilities.ClearBit(oldValue, bit);
                    }

                    // Passes the boxed int to the object overload, which writes it with the
                    // integer call.
                    result = SetRegisterValue(register, newValue) ? 1 : 0;
                }

                ReconnectIfFailed(result);

                return (result == 1);
            }
        }

        /// <summary>
        /// values must not be empty, because values[0] is passed by reference as the start of the
        /// native buffer.
        /// </summary>
        bool SetRegisterBlockInt32(int startRegister, int[] values)
        {
            if (!m_IsConnected)
            {
                ReconnectIfFailed(0);

                return false;
            }

            lock (m_SyncObject)
            {
                int result = Jet32.Jet32SetRegisterBlock(m_JetterHandle, values.Length, 1, (uint)startRegister, ref values[0]);

                ReconnectIfFailed(result);

                return (result == 1);
            }
        }

        /// <summary>
        /// Float counterpart of SetRegisterBlockInt32, with the same requirement that values is not
        /// empty.
        /// </summary>
        bool SetRegisterBlockFloat(int startRegister, float[] values)
        {
            if (!m_IsConnected)
            {
                ReconnectIfFailed(0);

                return false;
            }

            lock (m_SyncObject)
            {
                int result = Jet32.Jet32SetFloatRegisterBlock(m_JetterHandle, values.Length, 1, (uint)startRegister, ref values[0]);

                ReconnectIfFailed(result);

                return (result == 1);
            }
        }

        /// <summary>
        /// Only a result of 0 counts as failure. With DisableReconnect, it just marks the link
        /// disconnected and leaves the handle open. Otherwise it closes the handle, marks the link
        /// disconnected and reconnects through the same kind of interface.
        /// </summary>
        void ReconnectIfFailed(int result)
        {
            if (result == 0)
            {
                if (m_ControllerConfig.DisableReconnect)
                {
                    UpdateIsConnected(false);
                    return;
                }

                Trace.WriteLine("JetterAccess.ReconnectIfFailed...try to reconnect");

                lock (m_SyncObject)
                {
                    // A handle of 0 means nothing is open, so Jet32Disconnect is skipped.
                    if (m_JetterHandle != 0)
                    {
                        Jet32.Jet32Disconnect(m_JetterHandle);
                        m_JetterHandle = 0;
                    }

                    // Listeners first see the change to false here, and then a change to true
                    // below if the reconnect succeeds.
                    UpdateIsConnected(false);

                    bool connected = false;
                    if (m_ControllerConfig.SerialInterface != null)
                    {
                        // Reconnect reuses the port and baud rate found by the first Connect and
                        // does not search again. If Connect never succeeded on a serial port,
                        // m_UsedInterface can be null, and the reconnect then counts as failed.
                        connected = m_UsedInterface != null && TrySerialConnect(m_UsedInterface, m_UsedBaudRate, ref m_JetterHandle);
                    }

                    else
                    {
                        connected = TryEthernetConnect(ref m_JetterHandle);
                    }

                    // Raises the event only if the state differs from the false set just above.
                    UpdateIsConnected(connected);

                    System.Diagnostics.Trace.WriteLine(System.DateTime.Now.ToString() + ": JetterAccess.ReconnectIfFailed: Result of reconnecting: " + connected.ToString());
                }
            }
        }

        /// <summary>
        /// Raises the event only when the state actually changes. The handler runs synchronously on
        /// the calling thread, which may still hold m_SyncObject, as it does when called from
        /// ReconnectIfFailed.
        /// </summary>
        void UpdateIsConnected(bool isConnected)
        {
            if (m_IsConnected != isConnected)
            {
                m_IsConnected = isConnected;

                if (IsConnectedChanged != null)
                {
                    System.Diagnostics.Trace.WriteLine(System.DateTime.Now.ToString() + ": JetterAccess.UpdateIsConnected: Raising change: " + m_IsConnected.ToString());

                    IsConnectedChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// With a fixed baud rate, one attempt is made. Otherwise 19200, 9600 and 38400 are tried
        /// in that order. foundBaudRate stays 0 when nothing connects.
        /// </summary>
        bool TrySerialConnect(string interfaceName, out int foundBaudRate, ref int jetterHandle)
        {
            foundBaudRate = 0;
            jetterHandle = 0;
            bool result = false;

            if (!m_ControllerConfig.SerialInterface.IsAutoBaudRate)
            {
                result = TrySerialConnect(interfaceName, m_ControllerConfig.SerialInterface.BaudRate, ref jetterHandle);
                if (result)
                {
                    foundBaudRate = m_ControllerConfig.SerialInterface.BaudRate;
                }
            }
            else
            {
                int[] autoRates = new int[] { 19200, 9600, 38400 };

                foreach (var rate in autoRates)
                {
                    result = TrySerialConnect(interfaceName, rate, ref jetterHandle);
                    if (result)
                    {
                        foundBaudRate = rate;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The interface number is the text after the first three characters, so "COM3" gives 3. A
        /// name whose remainder is not a number makes Convert.ToInt32 throw.
        /// </summary>
        bool TrySerialConnect(string interfaceName, int baudRate, ref int jetterHandle)
        {
            Jet32.INTERFACEPARAMWDotNet interfaceParam = new Jet32.INTERFACEPARAMWDotNet();
            interfaceParam.dwStructSize = (uint)Marshal.SizeOf(typeof(Jet32.INTERFACEPARAMWDotNet));
            interfaceParam.connectParam.dwSize = (uint)Marshal.SizeOf(interfaceParam.connectParam);
            interfaceParam.jet32Interface = Jet32.JET32INTERFACEDotNet.JET32_INT_SERIALW;
            interfaceParam.nInterfaceNo = Convert.ToInt32(interfaceName.Substring(3), CultureInfo.InvariantCulture);
            interfaceParam.nControllerType = Convert.ToInt32(m_ControllerConfig.ControllerType);
            interfaceParam.connectParam.dwBaudrate = (uint)baudRate;
            interfaceParam.connectParam.dwTimeout = (uint)m_ControllerConfig.TimeoutInMilliseconds;

            Jet32.CONNECTINFODotNet connectInfo = new Jet32.CONNECTINFODotNet();
            connectInfo.dwSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(connectInfo);

            // A nonzero return means connected, and the handle has been written through the ref
            // argument.
            if (Jet32.Jet32ConnectExW(ref interfaceParam, ref jetterHandle, ref connectInfo) != 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Instance shortcut that connects with the current config.
        /// </summary>
        bool TryEthernetConnect(ref int jetterHandle)
        {
            return TryEthernetConnect(m_ControllerConfig, ref jetterHandle);
        }

        /// <summary>
        /// Static so that GetBestJetterConfigFile can probe candidate configs before one is chosen.
        /// On failure it traces the Jet32 error description, and any exception while fetching that
        /// description is caught and traced.
        /// </summary>
        static bool TryEthernetConnect(JetterControllerConfig controllerConfig, ref int jetterHandle)
        {
            System.Diagnostics.Trace.WriteLine("Calling TryEthernetConnect:" + controllerConfig.EthernetInterface.IPAddress);

            Jet32.INTERFACEPARAMWDotNet interfaceParam = new Jet32.INTERFACEPARAMWDotNet();
            interfaceParam.dwStructSize = (uint)Marshal.SizeOf(typeof(Jet32.INTERFACEPARAMWDotNet));
            interfaceParam.connectParam.dwSize = (uint)Marshal.SizeOf(interfaceParam.connectParam);
            interfaceParam.jet32Interface = controllerConfig.EthernetInterface.InterfaceType;
            interfaceParam.bUseTcpIp = Convert.ToInt32(true);

            // Converts the configured address string into the numeric field of the interface
            // struct.
            Jet32.Jet32ConvertIPAddressW(controllerConfig.EthernetInterface.IPAddress, ref interfaceParam.ulIPAddress);

            interfaceParam.nControllerType = Convert.ToInt32(controllerConfig.ControllerType);

            interfaceParam.connectParam.bForceOldProtocol = Convert.ToInt32(false);
            interfaceParam.connectParam.dwTimeout = (uint)controllerConfig.TimeoutInMilliseconds;

            Jet32.CONNECTINFODotNet connectInfo = new Jet32.CONNECTINFODotNet();
            connectInfo.dwSize = (uint)Marshal.SizeOf(connectInfo);

            if (Jet32.Jet32ConnectExW(ref interfaceParam, ref jetterHandle, ref connectInfo) != 0)
            {
                return true;
            }

            try
            {
                uint lastError = Jet32.Jet32GetLastError();

                StringBuilder errorDescr = new StringBuilder(1024);
                Jet32.Jet32GetErrorDescriptionW(lastError, errorDescr);

                System.Diagnostics.Trace.WriteLine("JetterAccess.TryEthernetConnect: " + errorDescr);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Exception while getting Connect error: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Starts a new group whenever the gap to the previous address exceeds maxDistance. For
        /// example, with maxDistance 2, addresses 10, 11, 13 and 20 give the groups {10, 11, 13}
        /// and {20}. The gap is measured between neighbours, so a group can span more than
        /// maxDistance, and equal addresses stay together. Empty input gives an empty list.
        /// </summary>
        static List<OnlineValueGroup> GetOnlineValueGroupsForRead(IEnumerable<IOnlineValue> onlineValues, int maxDistance)
        {
            List<OnlineValueGroup> result = new List<OnlineValueGroup>();

            int previousRegister = -1;
            List<IOnlineValue> current = new List<IOnlineValue>();

            foreach (IOnlineValue onlineValue in onlineValues)
            {
                int currentRegister = onlineValue.Description.StartAddress;

                if (previousRegister >= 0)
                {
                    int distance = currentRegister - previousRegister;
                    if (distance > maxDistance)
                    {
                        // create a new group
                        result.Add(new OnlineValueGroup(current));

                        current = new List<IOnlineValue>();
                    }
                }

                current.Add(onlineValue);

                previousRegister = currentRegister;
            }

            if ((current != null) && (current.Count > 0))
            {
                result.Add(new OnlineValueGroup(current));
            }

            return result;
        }

        /// <summary>
        /// Reads the whole range from MinRegister to MaxRegister, including any gap registers, then
        /// picks each value by its offset: with MinRegister 10, a value at 13 takes index 3. On
        /// failure no value is changed.
        /// </summary>
        bool GetBlockValues(OnlineValueGroup group, bool isFloatGroup)
        {
            bool returnValue;
            if (isFloatGroup)
            {
                float[] floats;
                returnValue = GetRegisterBlockFloat(group.MinRegister, group.MaxRegister, out floats);
                if (!returnValue)
                {
                    return false;
                }

                foreach (IOnlineValue onlineValue in group.ContainingOnlineValues)
                {
                    onlineValue.ExtendedValue = floats[onlineValue.Description.StartAddress - group.MinRegister];
                }
            }
            else
            {
                int[] ints;
                returnValue = GetRegisterBlockInt32(group.MinRegister, group.MaxRegister, out ints);
                if (!returnValue)
                {
                    return false;
                }

                foreach (IOnlineValue onlineValue in group.ContainingOnlineValues)
                {
                    int value = ints[onlineValue.Description.StartAddress - group.MinRegister];

                    // Integer reads are converted by data type, so DWORD becomes UInt32 and bit
                    // values become bool.
                    onlineValue.ExtendedValue = GetExtendedValueFromInt32(value, onlineValue.Description);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// A value is updated only when its read succeeds, and a failed read keeps the earlier
        /// ExtendedValue.
        /// </summary>
        bool GetSingleValue(IOnlineValue onlineValue)
        {
            bool returnValue;
            if (onlineValue.Description.DataType == "REAL")
            {
                float result;

                returnValue = GetRegisterValueFloat(onlineValue.Description.StartAddress, out result);

                if (returnValue)
                {
                    onlineValue.ExtendedValue = result;
                }
            }
            else
            {
                int result;

                returnValue = GetRegisterValueInt32(onlineValue.Description.StartAddress, out result);

                if (returnValue)
                {
                    onlineValue.ExtendedValue = GetExtendedValueFromInt32(result, onlineValue.Description);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Builds one entry per value in group order, so entry i is written to MinRegister + i
        /// regardless of the values' own addresses.
        /// </summary>
        bool SetBlockValuesInt32(OnlineValueGroup group)
        {
            System.Diagnostics.Trace.WriteLine("JetterAccess.SetBlockValuesInt32");

            int[] values = new int[group.ContainingOnlineValues.Count];

            int index = 0;
            foreach (IOnlineValue onlineValue in group.ContainingOnlineValues)
            {
                values[index] = GetInt32Value(onlineValue.ExtendedValue);
                index++;
            }

            return SetRegisterBlockInt32(group.MinRegister, values);
        }

        bool SetBlockValuesFloat(OnlineValueGroup group)
        {
            System.Diagnostics.Trace.WriteLine("JetterAccess.SetBlockValuesInt32");

            float[] values = new float[group.ContainingOnlineValues.Count];

            int index = 0;
            foreach (IOnlineValue onlineValue in group.ContainingOnlineValues)
            {
                // The unboxing cast requires a boxed float; any other type throws
                // InvalidCastException.
                values[index] = (float)onlineValue.ExtendedValue;
                index++;
            }

            return SetRegisterBlockFloat(group.MinRegister, values);
        }

        /// <summary>
        /// A bool becomes 1 or 0, a UInt32 is reinterpreted bit for bit, and an Int32 passes
        /// through unchanged. Other types throw NotSupportedException, and null throws in GetType()
        /// when the message is built.
        /// </summary>
        static int GetInt32Value(object extendedValue)
        {
            if (extendedValue is bool)
            {
                bool value = (bool)extendedValue;

                return value ? 1 : 0;
            }


            if (extendedValue is UInt32)
            {
                // rule: always keep bit structure of byte when casting types

                UInt32 value = (UInt32)extendedValue;

                // Keeps the bit pattern, so 4294967295 (all bits set) becomes -1 rather than
                // overflowing.
                return BitConverter.ToInt32(BitConverter.GetBytes(value), 0);
            }

            if (extendedValue is Int32)
            {
                Int32 value = (Int32)extendedValue;

                return value;
            }

            throw new NotSupportedException("Type not convertible to Int32: " + extendedValue.GetType().Name);
        }

        bool SetSingleValue(IOnlineValue onlineValue)
        {
            bool returnValue = true;
            if (onlineValue.Description.IsBit)
            {
                // Bit writes use the integer Value property compared with 1, not ExtendedValue.
                returnValue = SetRegisterValue(onlineValue.Description.StartAddress, onlineValue.Description.Bit, (onlineValue.Value == 1));
            }
            else
            {
                returnValue = SetRegisterValue(onlineValue.Description.StartAddress, onlineValue.ExtendedValue);
            }

            return returnValue;
        }

        void TraceSetRegister(int register, int value)
        {
            System.Diagnostics.Trace.WriteLine("Set single value on " + register.ToString(CultureInfo.InvariantCulture) + ": " + value.ToString(CultureInfo.InvariantCulture) + " (" + Convert.ToString(value, 2) + ")");
        }

        void TraceSetRegisterFloat(int register, float value)
        {
            System.Diagnostics.Trace.WriteLine("Set single value on " + register.ToString(CultureInfo.InvariantCulture) + ": " + value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// DWORD reinterprets the bits as UInt32, so -1 becomes 4294967295. REAL reinterprets the
        /// bits as float. Other types give a bool for bit descriptions and the plain int otherwise.
        /// </summary>
        object GetExtendedValueFromInt32(int value, OnlineValueDescription description)
        {
            switch (description.DataType)
            {
                case "DWORD":
                    return BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);

                case "REAL":
                    return BitConverter.ToSingle(BitConverter.GetBytes(value), 0);

                default:
                    if (description.IsBit)
                    {
                        return OnlineUtilities.GetBit(value, description.Bit) == 1;
                    }

                    return value;

            }
        }

        /// <summary>
        /// Loads the config from the file name. If it has alternatives, it follows the
        /// AlternativeControllerConfig chain from the main config, probes each one over Ethernet
        /// and returns the first that connects, closing the probe handle. If none connects, it
        /// returns the main config.
        /// </summary>
        static JetterControllerConfig GetBestJetterConfigFile(string customConfigFileName)
        {
            JetterControllerConfig bestConfig = new JetterControllerConfig(customConfigFileName);

            // If AlternativeControllerConfig exists, try all possibilities
            if (bestConfig.AlternativeControllerConfig != null)
            {
                JetterControllerConfig config = bestConfig;

                while (config != null)
                {
                    int jetterHandle = 0;
                    if (TryEthernetConnect(config, ref jetterHandle))
                    {
                        Jet32.Jet32Disconnect(jetterHandle);
                        return config;
                    }
                    config = config.AlternativeControllerConfig;
                }
            }

            return bestConfig;
        }
    }
}
