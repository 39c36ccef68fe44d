/*
 * Reads and writes PLC variables over TwinCAT ADS. Connect opens a TcAdsClient to the configured
 * address and port and builds a SymbolInfoProvider that maps each value description to an index
 * group, an index offset and a size. GetValues and SetValues pass values through
 * BitAddressGrouper, then send them as batched sum-up read or write requests. Any ADS failure
 * clears the connected flag, and the next access tries to reconnect at most once every 5000 ms. In
 * optional own-thread mode, every ADS call runs on one dedicated STA thread that a WPF Dispatcher
 * drives; Connect, Disconnect and Dispose first re-enter themselves on that thread and only then
 * take the shared lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using TwinCAT.Ads;
using TalbeTor.HmiScreen.Online.Communication;
using System.Threading;
using System.Windows.Threading;

namespace TalbeTor.HmiScreen.Online.BeckhoffAccess
{
    /// <summary>
    /// Online Beckhoff Access
    /// </summary>
    public class BeckhoffAccess : IOnlineAccessDriver
    {
        #region Fields

        /// <summary>
        /// Guards the client, the symbol provider, the config swap in Connect, the reconnect
        /// timestamp and the disposed flag; Monitor locks are re-entrant, so Connect and Disconnect
        /// can be called while it is already held on the same thread.
        /// </summary>
        private readonly object m_SyncObject;

        /// <summary>
        /// Stays null when the parameterless constructor was used and Initialize(config) was never
        /// called; Connect then builds one from m_CustomConfigFileName.
        /// </summary>
        private BeckhoffControllerConfig m_ControllerConfig;

        /// <summary>
        /// Only read by Connect, and only when no config object exists yet at that moment.
        /// </summary>
        private string m_CustomConfigFileName;

        /// <summary>
        /// Replaced on every Connect and set to null on Disconnect; readers copy it under the lock
        /// and then use the copy outside it.
        /// </summary>
        private TcAdsClient m_AdsClient;

        /// <summary>
        /// Exists only after a successful Connect and is reset to null on Disconnect, so
        /// PreInitializeSymbol(s) and GetIndices need a live connection first.
        /// </summary>
        private SymbolInfoProvider m_SymbolInfoProvider;

        /// <summary>
        /// Volatile so that readers outside the lock see the latest state; UpdateIsConnected is the
        /// only place that writes it.
        /// </summary>
        private volatile bool m_IsConnected;

        /// <summary>
        /// Set as the last step of Dispose; TryReconnect refuses to reconnect afterwards, and
        /// Dispose and Disconnect stop hopping to the thread that has been shut down.
        /// </summary>
        private bool m_IsDisposed;

        /// <summary>
        /// Null unless own-thread mode was requested; when it is set, every ADS call is routed
        /// through its Invoke.
        /// </summary>
        private readonly BeckhoffThreadHolder m_StaThreadHolder;

        // 5 sec
        private long m_LastTryReconnectInTicks = 0;

        #endregion

        #region Platform - Invoke

        /// <summary>
        /// Called only as a probe: a successful call proves that the native ADS library can be
        /// loaded.
        /// </summary>
        [DllImport("TcAdsDll.dll")]
        static extern int AdsGetDllVersion();

        /// <summary>
        /// Returns milliseconds since system start, not DateTime ticks; it feeds the reconnect
        /// throttle and the elapsed-time trace in BlockRead.
        /// </summary>
        [DllImport("Kernel32.dll")]
        private static extern long GetTickCount64();

        /// <summary>
        /// Determines whether the Beckhoff driver is available.
        /// </summary>
        /// <returns>true, if the driver is available</returns>
        public static bool IsBeckhoffAvailable()
        {
            // Only a missing library or file reports false; any other exception from the probe
            // still counts as available.
            try { AdsGetDllVersion(); return true; }
            // .NET 4.8:
            catch (DllNotFoundException) { return false; }
            // .NET 4.8:
            catch (FileNotFoundException) { return false; }
            catch (Exception) { return true; } // .NET 4: happens!
        }

        /// <summary>
        /// Unit is milliseconds, so the "&lt; 5000" check in TryReconnect means five seconds.
        /// </summary>
        public static long TickCount64 { get { return GetTickCount64(); } }

        #endregion

        /// <summary>
        /// Gets the ADS client.
        /// </summary>
        /// <value>
        /// The ADS client. Do not dispose.
        /// </value>
        public object AdsClient { get { return m_AdsClient; } }

        /// <summary>
        /// Initializes a new parameterless instance of the <see cref="BeckhoffAccess"/> class.
        /// </summary>
        public BeckhoffAccess()
        {
            // Every instance gets its lock object, because the config constructor chains to this
            // one.
            m_SyncObject = new object();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BeckhoffAccess"/> class.
        /// </summary>
        /// <param name="config">The configuration.</param>
        /// <param name="useAdsClientInOwnThread">if set to <c>true</c>, ADS Client's method calls will be in another, own thread.</param>
        public BeckhoffAccess(BeckhoffControllerConfig config, bool useAdsClientInOwnThread = false)
            : this()
        {
            // May be null; Connect then falls back to a config built from the custom file name.
            m_ControllerConfig = config;
            // The holder starts its STA thread right away in its own constructor, so the thread
            // exists before any call is made.
            if (useAdsClientInOwnThread)
                m_StaThreadHolder = new BeckhoffThreadHolder();
        }

        /// <summary>
        /// Initializes the specified configuration.
        /// </summary>
        /// <param name="config">The configuration.</param>
        public void Initialize(BeckhoffControllerConfig config)
        {
            // A new config takes effect on the next Connect; an open client keeps the address and
            // port it was opened with.
            m_ControllerConfig = config;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // In own-thread mode the teardown runs on the dedicated thread, like Connect, so the
            // lock is never held there while waiting for that thread.
            if (m_StaThreadHolder != null && !m_StaThreadHolder.IsOwnThread && !m_IsDisposed)
            {
                // The call blocks until Dispose has run on the dedicated thread. There IsOwnThread
                // is true, so that pass goes on to the locked teardown.
                m_StaThreadHolder.Invoke(new Action(Dispose));
                return;
            }
            // Disconnect takes the same lock again on this thread, which Monitor allows.
            lock (m_SyncObject)
            {
                // A client that is still held after a lost connection is released too, even though
                // the flag is already false.
                if (m_IsConnected || m_AdsClient != null)
                    Disconnect();
                // Shutdown of the dispatcher is only queued, after the client has been disposed,
                // so the client's disposal still runs on that thread.
                if (m_StaThreadHolder != null)
                    m_StaThreadHolder.Dispose();
                // Set last; later Disconnect calls stay on the calling thread, and TryReconnect
                // returns false.
                m_IsDisposed = true;
            }
        }

        #region IOnlineAccessDriver

        /// <summary>
        /// Service provider - can provide <see cref="IOnlineAccessDescription" />
        /// </summary>
        /// <param name="serviceType">Type of the service.</param>
        /// <returns></returns>
        public object GetService(Type serviceType)
        {
            // Types that this driver implements, such as the driver interface, get this instance
            // back; IOnlineAccessDescription gets a new description object; any other type gets
            // null.
            if (serviceType == null) throw new ArgumentNullException("serviceType");
            if (serviceType.IsInstanceOfType(this)) return this;
            if (serviceType == typeof(IOnlineAccessDescription))
            {
                // Lists both the IEC type names and the sized alias names, so descriptions in
                // either naming are accepted as primitive types.
                string[] supportedPrimitiveTypes =
                {
                    "BOOL", "BYTE", "WORD", "DWORD", "SINT", "INT", "DINT", "LINT", "USINT", "UINT", "UDINT", "ULINT",
                    "REAL", "LREAL",
                    "BIT", "INT8", "INT16", "INT32", "INT64", "UINT8", "UINT16", "UINT32", "UINT64", "FLOAT", "DOUBLE"
                };
                // A new description object is built on each request; nothing is cached.
                return new OnlineAccessDescription(null, true, supportedPrimitiveTypes);
            }
            return null;
        }

        /// <summary>
        /// Initializes the online access with a custom parameter.
        /// </summary>
        /// <param name="param">The parameter.</param>
        public void Initialize(string param)
        {
            // Only stores the name; the file is used later, when Connect has no config object.
            m_CustomConfigFileName = param;
        }

        /// <summary>
        /// Pre-initializes the symbols.
        /// </summary>
        /// <param name="onlineValueDescriptions">The online value descriptions.</param>
        /// <exception cref="ArgumentNullException">onlineValueDescriptions</exception>
        public void PreInitializeSymbols(IEnumerable<OnlineValueDescription> onlineValueDescriptions)
        {
            // Each description is resolved now, so that later reads and writes find its layout
            // already loaded.
            if (onlineValueDescriptions == null) throw new ArgumentNullException("onlineValueDescriptions");
            foreach (var ovd in onlineValueDescriptions)
                m_SymbolInfoProvider.EnsureSymbolLoaded(ovd);
        }

        /// <summary>
        /// Pre-initializes the symbol.
        /// </summary>
        /// <param name="onlineValueDescription">The online value description.</param>
        /// <returns>Block layout information</returns>
        /// <exception cref="ArgumentNullException">onlineValueDescriptions</exception>
        public SymbolInfo PreInitializeSymbol(OnlineValueDescription onlineValueDescription)
        {
            if (onlineValueDescription == null) throw new ArgumentNullException("onlineValueDescription");
            // Needs a prior successful Connect, because the provider is created there.
            return m_SymbolInfoProvider.EnsureSymbolLoaded(onlineValueDescription);
        }

        #endregion

        #region Connect / Disconnect / IsConnected

        /// <summary>
        /// Raised when [IsConnected changed].
        /// </summary>
        public event EventHandler IsConnectedChanged;

        /// <summary>
        /// Connects this instance.
        /// </summary>
        /// <returns>
        /// The operation result.
        /// </returns>
        public OnlineOperationResult Connect()
        {
            // Wraps the throwing overload, so callers such as TryReconnect always get a result
            // object instead of an exception.
            try { return Connect(false); }
            catch (Exception ex) { return new OnlineOperationResult(ex.Message); }
        }

        /// <summary>
        /// Connects this instance.
        /// </summary>
        /// <param name="throwError">if set to <c>true</c> [throw error].</param>
        /// <returns>
        /// The connect result.
        /// </returns>
        public OnlineOperationResult Connect(bool throwError)
        {
            // In own-thread mode the whole connect runs on the dedicated thread, so the lock is
            // never held there while waiting for that thread.
            if (m_StaThreadHolder != null && !m_StaThreadHolder.IsOwnThread)
            {
                // The whole connect re-runs on the dedicated thread, where IsOwnThread is true;
                // the closure carries the result back, because Invoke returns nothing that is used
                // here.
                OnlineOperationResult ownThreadResult = null;
                m_StaThreadHolder.Invoke(new Action(() => { ownThreadResult = Connect(throwError); }));
                return ownThreadResult;
            }
            // ReSharper disable InconsistentlySynchronizedField
            lock (m_SyncObject)
            {
                // Reconnecting always tears down the old client first; if it was marked connected,
                // IsConnectedChanged(false) fires before the new attempt.
                if (m_AdsClient != null)
                    Disconnect();
                // Built lazily, so Initialize(string) may be called at any time before the first
                // Connect.
                if (m_ControllerConfig == null)
                    m_ControllerConfig = new BeckhoffControllerConfig(m_CustomConfigFileName);
                try
                {
                    // Placeholder only; both branches below overwrite it.
                    Tuple<TcAdsClient, OnlineOperationResult> connectResult = new Tuple<TcAdsClient, OnlineOperationResult>(null, null);
                    // At this point in own-thread mode the code already runs on the dispatcher
                    // thread, so Invoke with Send priority runs the delegate inline instead of
                    // queuing it.
                    if (m_StaThreadHolder != null)
                        m_StaThreadHolder.Invoke(new Action(() => { connectResult = ConnectInternal(m_ControllerConfig); }));
                    else
                        connectResult = ConnectInternal(m_ControllerConfig);
                    m_AdsClient = connectResult.Item1;
                    // A failure reported by ConnectInternal is returned even when throwError is
                    // true; the connected flag keeps its old value, which is false after the
                    // Disconnect above.
                    if (m_AdsClient == null) return connectResult.Item2;
                    // A fresh provider per connection, so symbol layouts cached for an earlier
                    // client are not reused.
                    m_SymbolInfoProvider = new SymbolInfoProvider(m_AdsClient, m_ControllerConfig.RootSymbolName);
                    // Subscribed only after the provider exists; the handler clears the flag when
                    // the client reports that it is disconnected.
                    m_AdsClient.AdsStateChanged += m_AdsClient_AdsStateChanged;
                }
                catch (Exception ex)
                {
                    // Exceptions from the provider or the subscription end up here, and the
                    // half-set-up client is disposed before the result is built.
                    Trace.WriteLine(ex.ToString());
                    // ReSharper disable EmptyGeneralCatchClause
                    try { if (m_AdsClient != null) m_AdsClient.Dispose(); m_AdsClient = null; } catch { }
                    // ReSharper restore EmptyGeneralCatchClause
                    if (throwError)
                        throw;
                    // Without throwError the message becomes a failed result; the connected flag
                    // is left as it is.
                    return new OnlineOperationResult(ex.Message);
                }
            }
            // ReSharper restore InconsistentlySynchronizedField
            UpdateIsConnected(true);
            // Success is reported only after the connected flag has been raised just above,
            // outside this method's own lock block.
            return OnlineOperationResult.Succeeded;
        }

        /// <summary>
        /// Static and free of instance state, so it can run on either thread; it returns the client
        /// and an empty result on success, or null and an error message.
        /// </summary>
        private static Tuple<TcAdsClient, OnlineOperationResult> ConnectInternal(BeckhoffControllerConfig config)
        {
            // Checked first, so that a missing ADS installation gives a readable message instead
            // of a type-load failure from TcAdsClient.
            if (!IsBeckhoffAvailable())
            {
                Trace.WriteLine("Beckhoff ADS not installed");
                return new Tuple<TcAdsClient, OnlineOperationResult>(null, new OnlineOperationResult("Beckhoff ADS not installed"));
            }
            TcAdsClient adsClient = null;
            try
            {
                adsClient = new TcAdsClient();
                // An empty address uses Connect(port), which targets the local AMS router;
                // otherwise the configured address is used with the same port.
                if (String.IsNullOrEmpty(config.Address))
                    adsClient.Connect(config.Port);
                else
                    adsClient.Connect(config.Address, config.Port);
                // A timeout that cannot be set is ignored; the client keeps its default timeout,
                // and the connection still counts as successful.
                try { adsClient.Timeout = config.TimeoutMilliseconds; }
                // ReSharper disable EmptyGeneralCatchClause
                catch (Exception) { }
                // ReSharper restore EmptyGeneralCatchClause

                return new Tuple<TcAdsClient, OnlineOperationResult>(adsClient, new OnlineOperationResult());
            }
            catch (Exception ex)
            {
                // A client that was created but failed to connect is disposed before the error is
                // returned.
                if (adsClient != null)
                    adsClient.Dispose();
                Trace.WriteLine(ex.ToString());
                return new Tuple<TcAdsClient, OnlineOperationResult>(null, new OnlineOperationResult(ex.Message));
            }
        }

        /// <summary>
        /// Disconnects this instance.
        /// </summary>
        /// <returns>
        /// The operation result.
        /// </returns>
        public OnlineOperationResult Disconnect()
        {
            // In own-thread mode the whole disconnect runs on the dedicated thread, like Connect.
            if (m_StaThreadHolder != null && !m_StaThreadHolder.IsOwnThread && !m_IsDisposed)
            {
                // Runs again on the dedicated thread, so the lock and the client disposal happen
                // there; this is skipped after Dispose, when that thread is gone.
                OnlineOperationResult ownThreadResult = null;
                m_StaThreadHolder.Invoke(new Action(() => { ownThreadResult = Disconnect(); }));
                return ownThreadResult;
            }
            // Re-entered from Dispose and from Connect while the lock is already held on this
            // thread.
            lock (m_SyncObject)
            {
                // Teardown happens while marked connected or while a client is still held, so a
                // client left after a lost connection is released as well.
                if (m_IsConnected || m_AdsClient != null)
                {
                    try
                    {
                        if (m_AdsClient != null)
                        {
                            // Unhooked before disposal, so the state-change handler cannot run
                            // against a client that is being torn down or against the null set
                            // below.
                            m_AdsClient.AdsStateChanged -= m_AdsClient_AdsStateChanged;

                            // In own-thread mode this code is already on that thread, so the
                            // Invoke runs inline; exceptions from Dispose are swallowed in both
                            // branches.
                            if (m_StaThreadHolder != null)
                                m_StaThreadHolder.Invoke(new Action(() =>
                                    {
// ReSharper disable EmptyGeneralCatchClause
                                        try { m_AdsClient.Dispose(); }
                                        catch (Exception) { }
// ReSharper restore EmptyGeneralCatchClause
                                    }));
                            else
// ReSharper disable EmptyGeneralCatchClause
                                try { m_AdsClient.Dispose(); }
                                catch (Exception) { }
// ReSharper restore EmptyGeneralCatchClause
                            m_AdsClient = null;
                            // The provider is tied to the old client, so it is dropped with it;
                            // symbol calls fail until the next Connect.
                            m_SymbolInfoProvider = null;
                        }
                        // Fires IsConnectedChanged only if the flag was true.
                        UpdateIsConnected(false);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.ToString());
                        // Only the unhook or the thread hop can throw here; the flag may then stay
                        // true while the client is kept.
                        return new OnlineOperationResult(ex.Message);
                    }
                }
            }
            // When nothing was connected or held, the call is a no-op that still reports success.
            return new OnlineOperationResult();
        }

        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        public bool IsConnected { get { return m_IsConnected; } }

        /// <summary>
        /// Gets the timeout.
        /// </summary>
        /// <value>
        /// The timeout.
        /// </value>
        public int TimeoutInMilliseconds
        {
            // Without a config the value falls back to 5000 ms.
            get { return m_ControllerConfig != null ? m_ControllerConfig.TimeoutMilliseconds : 5000; }
        }

        #endregion

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">values</exception>
        private OnlineOperationResult GetValuesInternal(IEnumerable<IOnlineValue> values)
        {
            // Null input throws; an empty sequence passes, and it ends in the branch that has no
            // symbols.
            if (values == null) throw new ArgumentNullException("values");
            // Materialized once, because the values are indexed several times and positions must
            // line up with variableInfos.
            var valArray = values.ToArray();

            // The reconnect attempt is throttled; within five seconds of the last attempt this
            // returns the error at once.
            if (!m_IsConnected && !TryReconnect())
                return new OnlineOperationResult("PLC not connected and reconnect failed");

            TcAdsClient adsClient;
            SymbolInfoProvider symbolInfoProvider;
            lock (m_SyncObject)
            {
                // Snapshot under the lock, then used without it, so a concurrent Disconnect cannot
                // null these out in the middle of the read.
                adsClient = m_AdsClient;
                symbolInfoProvider = m_SymbolInfoProvider;
            }
            if (adsClient == null)
                return new OnlineOperationResult("Client not found");
            if (symbolInfoProvider == null)
                return new OnlineOperationResult("SymbolInfoProvider not found");

            // only sync actions
            SymbolInfo[] variableInfos = new SymbolInfo[valArray.Length];
            // The indexer yields null for descriptions it cannot resolve, and position i in
            // variableInfos matches valArray[i].
            for (int i = 0; i < valArray.Length; i++)
                variableInfos[i] = symbolInfoProvider[valArray[i].Description];

            try
            {
                // Only resolved symbols are put into the request, so the response order follows
                // this filtered array, not valArray.
                SymbolInfo[] variableInfosWithSymbol = (variableInfos.Where(a => a != null).ToArray());
                if (variableInfosWithSymbol.Length > 0)
                {
                    // The caller owns and disposes the stream that BlockRead returns.
                    using (AdsStream blockReadStream = BlockRead(adsClient, variableInfosWithSymbol))
                    {
                        using (var blockReadReader = new AdsBinaryReader(blockReadStream))
                        {
                            StringBuilder errorMessages = new StringBuilder();
                            for (int i = 0; i < variableInfosWithSymbol.Length; i++)
                            {
                                // A sum-up read response starts with one Int32 error code per
                                // requested variable, in request order, before any data bytes.
                                int error = blockReadReader.ReadInt32();
                                if (error != 0)
                                {
                                    string errMessage = String.Format("Unable to read variable {0} (Error = {1})", variableInfosWithSymbol[i].Name, error) + Environment.NewLine;
                                    System.Diagnostics.Trace.WriteLine(errMessage);
                                    errorMessages.Append(errMessage);
                                }
                            }
                            var errors = errorMessages.ToString();
                            // A single failing variable fails the whole batch: every value gets a
                            // null value and bad quality, and the collected messages are returned.
                            if (!String.IsNullOrEmpty(errors))
                            {
                                valArray.ToList().ForEach(a =>
                                {
                                    a.ExtendedValue = null;
                                    a.Quality = new OnlineValueQuality(false, "General read error");
                                });
                                return new OnlineOperationResult(errors);
                            }
                            // Data is read in the original order while unknown entries are
                            // skipped. For [A, B unknown, C], the request holds A and C, the
                            // stream holds errA, errC, dataA, dataC, and B only gets bad quality.
                            for (int i = 0; i < valArray.Length; i++)
                            {
                                var ovVal = valArray[i];
                                var boeckhoffVariable = variableInfos[i];
                                if (boeckhoffVariable != null)
                                    ovVal.ExtendedValue = boeckhoffVariable.Read(blockReadReader);
                                else
                                {
                                    ovVal.ExtendedValue = null;
                                    ovVal.Quality = new OnlineValueQuality(false, "Symbol not found");
                                }
                            }
                        }
                    }
                }
                else
                {
                    // No description resolved: every value is marked bad, yet the method still
                    // returns Succeeded.
                    for (int i = 0; i < valArray.Length; i++)
                    {
                        var ovVal = valArray[i];
                        ovVal.ExtendedValue = null;
                        ovVal.Quality = new OnlineValueQuality(false, "General read error");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception marks every value bad and is treated as a lost connection, so the
                // next access attempts a reconnect.
                valArray.ToList().ForEach(a =>
                {
                    a.ExtendedValue = null;
                    a.Quality = new OnlineValueQuality(false, "General read error");
                });
                Trace.WriteLine(ex.ToString());
                UpdateIsConnected(false);
                return new OnlineOperationResult(ex.Message);
            }
            // Values with unknown symbols are marked bad without making the overall result fail.
            return OnlineOperationResult.Succeeded;
        }

        /// <summary>
        /// The whole write, including any reconnect, runs under the lock, unlike reads, which only
        /// hold it to take a snapshot.
        /// </summary>
        private OnlineOperationResult SetValuesInternal(IEnumerable<IOnlineValue> values)
        {
            if (values == null) throw new ArgumentNullException("values");
            lock (m_SyncObject)
            {
                if (!m_IsConnected && !TryReconnect())
                    return new OnlineOperationResult("Not connected");
                if (m_AdsClient == null)
                    return new OnlineOperationResult("Client not available");
                // Writes are split into sum-up blocks of at most 1500 data bytes each.
                return WriteMultipleValues(values, 1500);
            }
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <returns>Result of operation</returns>
        public OnlineOperationResult GetValues(IEnumerable<IOnlineValue> values)
        {
            // The grouped list is what gets read; grouped results are applied back only when the
            // read succeeded.
            var groupedValues = BitAddressGrouper.GetGroupedOnlineValues(values);
            var result = OnlineOperationResult.Succeeded;
            // In own-thread mode the read runs on the dedicated thread, and the call blocks until
            // it finishes.
            if (m_StaThreadHolder != null)
                m_StaThreadHolder.Invoke(new Action(() => { result = GetValuesInternal(groupedValues); }));
            else
                result = GetValuesInternal(groupedValues);
            if (result.IsSucceeded)
                BitAddressGrouper.ApplyBitValues(groupedValues);
            return result;
        }

        /// <summary>
        /// Sets the values.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <returns>Result of operation</returns>
        public OnlineOperationResult SetValues(IEnumerable<IOnlineValue> values)
        {
            var result = OnlineOperationResult.Succeeded;
            var groupedValues = BitAddressGrouper.GetGroupedOnlineValues(values);
            // The grouped values are prepared with this driver before the write is sent.
            BitAddressGrouper.InitializeGroupedOnlineValues(this, groupedValues);
            // The write runs synchronously on the dedicated thread when one exists.
            if (m_StaThreadHolder != null)
                m_StaThreadHolder.Invoke(new Action(() => { result = SetValuesInternal(groupedValues); }));
            else
                result = SetValuesInternal(groupedValues);
            return result;
        }

        /// <summary>
        /// Gets the BB32 hmi indices.
        /// </summary>
        /// <param name="onlineValueDescription">The online value description.</param>
        /// <param name="indexGroup">The index group.</param>
        /// <param name="indexOffset">The index offset.</param>
        /// <param name="plcSizeInBytes">Integer value required to read the complete data length inf bytes</param>
        /// <exception cref="ArgumentNullException">onlineValueDescription</exception>
        public void GetIndices(OnlineValueDescription onlineValueDescription, out long indexGroup, out long indexOffset,
                               out int plcSizeInBytes)
        {
            if (onlineValueDescription == null)
                throw new ArgumentNullException("onlineValueDescription");

            // ReSharper disable InconsistentlySynchronizedField
            lock (m_SyncObject)
            {
                // The description must resolve to a symbol, and a Connect must have created the
                // provider; a null result is not handled.
                var sym = m_SymbolInfoProvider[onlineValueDescription];
                indexGroup = sym.IndexGroup;
                indexOffset = sym.IndexOffset;
                plcSizeInBytes = sym.SizeInBytes;
            }
            // ReSharper restore InconsistentlySynchronizedField
        }

        /// <summary>
        /// Direct read invalid
        /// </summary>
        /// <typeparam name="T">Variable type for reading directly</typeparam>
        /// <param name="indexGroup">The index group.</param>
        /// <param name="indexOffset">The index offset.</param>
        /// <param name="result">The result.</param>
        /// <returns>Success or not</returns>
        public bool GetValue<T>(long indexGroup, long indexOffset, out T result)
        {
            // This direct read does not go through the dedicated thread, even in own-thread mode.
            TcAdsClient adsClient;
            // ReSharper disable once InconsistentlySynchronizedField
            lock (m_SyncObject) { adsClient = m_AdsClient; }
            // With no client held, for example after Disconnect, this returns false without trying
            // to reconnect.
            if (adsClient == null)
            {
                result = default(T);
                return false;
            }
            // ReSharper disable once InconsistentlySynchronizedField
            if (!m_IsConnected && !TryReconnect())
            {
                result = default(T);
                return false;
            }
            try
            {
                // ReadAny marshals the bytes at the given group and offset into T.
                result = (T)adsClient.ReadAny(indexGroup, indexOffset, typeof(T));
                return true;
            }
            catch (Exception)
            {
                // Any read failure is treated as a lost connection and reported as false with
                // default(T).
                UpdateIsConnected(false);
                result = default(T);
                return false;
            }
        }

        /// <summary>
        /// Gets the raw values
        /// </summary>
        /// <param name="indexGroup">The index group.</param>
        /// <param name="indexOffset">The index offset.</param>
        /// <param name="count">The count.</param>
        /// <param name="elementSize">Size of the element.</param>
        /// <returns></returns>
        public MemoryStream GetRawValues(long indexGroup, long indexOffset, int count, int elementSize)
        {
            TcAdsClient adsClient;
            lock (m_SyncObject) { adsClient = m_AdsClient; }
            if (adsClient == null)
                return null;
            if (!m_IsConnected && !TryReconnect())
                return null;
            try
            {
                // The buffer holds count times elementSize bytes, for example 10 elements of 4
                // bytes each give 40 bytes.
                AdsStream stream = new AdsStream(count * elementSize);
                adsClient.Read(indexGroup, indexOffset, stream, 0, elementSize * count);
                return stream;
            }
            catch (Exception)
            {
                UpdateIsConnected(false);
                // Null means either no connection or a failed read; a failed read also clears the
                // connected flag.
                return null;
            }
        }

        /// <summary>
        /// Gets the date and time value.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">bytes</exception>
        /// <exception cref="NotSupportedException">4 bytes required for date conversion</exception>
        public static DateTime GetDateTimeFromBytes(byte[] bytes)
        {
            if (bytes == null) throw new ArgumentNullException("bytes");
            // A PLC DATE value is exactly 4 bytes; any other length is rejected.
            if (bytes.Length != 4) throw new NotSupportedException("4 bytes required for date conversion");
            using (var stream = new AdsStream(bytes))
            {
                using (var reader = new AdsBinaryReader(stream))
                {
                    return reader.ReadPlcDATE();
                }
            }
        }

        /// <summary>
        /// Gets the date time as bytes.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <returns></returns>
        public static byte[] GetDateTimeAsBytes(DateTime dateTime)
        {
            // The stream size matches the 4-byte PLC DATE that WritePlcType produces for a
            // DateTime.
            using (var stream = new AdsStream(4))
            {
                using (var binWriter = new AdsBinaryWriter(stream))
                    binWriter.WritePlcType(dateTime);
                return stream.GetBuffer();
            }
        }

        /// <summary>
        /// Produces a fixed-length PLC string buffer of length bytes, using WritePlcString's
        /// handling of long input.
        /// </summary>
        public static byte[] GetStringAsBytes(string data, int length)
        {
            using (AdsStream stream = new AdsStream(length))
            {
                using (AdsBinaryWriter writer = new AdsBinaryWriter(stream))
                    writer.WritePlcString(data, length);
                return stream.GetBuffer();
            }
        }

        /// <summary>
        /// Results the From raw bytes.
        /// </summary>
        /// <param name="rawValue">The raw value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <returns></returns>
        public static object FromByteArray(byte[] rawValue, Type targetType)
        {
            // DATE values are decoded through the PLC date reader; all other types are read as raw
            // memory layout.
            if (targetType == typeof(DateTime))
            {
                return GetDateTimeFromBytes(rawValue);
            }
            // The array is pinned so that PtrToStructure can read it as targetType; it must hold
            // at least Marshal.SizeOf(targetType) bytes.
            GCHandle handle = GCHandle.Alloc(rawValue, GCHandleType.Pinned);
            object result = Marshal.PtrToStructure(handle.AddrOfPinnedObject(), targetType);
            handle.Free();
            return result;
        }

        /// <summary>
        /// Typed shortcut; the cast fails when targetType cannot be unboxed to T.
        /// </summary>
        public static T FromByteArray<T>(byte[] rawValue)
        {
            return (T)FromByteArray(rawValue, typeof(T));
        }

        /// <summary>
        /// Returns the marshalled layout of value, cut to maxLength bytes when it is longer.
        /// </summary>
        public static byte[] ToByteArray(object value, int maxLength)
        {
            if (value is DateTime)
            {
                return GetDateTimeAsBytes((DateTime)value);
            }
            // Fix to avoid that boolean is transmitted as 4 bytes over the network
            if (value is bool)
            {
                // Any true becomes 1 and false becomes 0, in a single byte.
                byte boolByte = (byte) ((bool) value != false ? 1 : 0);
                return new byte[] { boolByte };
            }

            // The buffer size comes from the marshalled size of the boxed value's type.
            byte[] bytes = new byte[Marshal.SizeOf(value)];
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
            handle.Free();
            // Truncation keeps the leading bytes. On a little-endian machine, an int 0x01020304
            // with maxLength 2 yields 04 03, the low-order half.
            if (maxLength < bytes.Length)
            {
                byte[] result = new byte[maxLength];
                Array.Copy(bytes, result, maxLength);
                return result;
            }
            return bytes;
        }

        #region Additional private methods

        /// <summary>
        /// Throttles reconnect attempts to one per 5000 ms and returns whether the attempt
        /// succeeded.
        /// </summary>
        private bool TryReconnect()
        {
            lock (m_SyncObject)
            {
                // After Dispose no reconnect is ever attempted.
                if (m_IsDisposed)
                    return false;
                // With the last attempt at 12000 ms, a call at 15000 ms returns false; a call at
                // 17500 ms tries again. The first call tries at once unless the system has been up
                // for less than five seconds.
                if (TickCount64 - m_LastTryReconnectInTicks < 5000)
                    return false;
                // Stamped before connecting, so a failed attempt also blocks retries for the next
                // five seconds.
                m_LastTryReconnectInTicks = TickCount64;
                // On the dedicated thread, or when there is none, Connect runs while the lock is
                // still held, which re-entry allows.
                if (m_StaThreadHolder == null || m_StaThreadHolder.IsOwnThread)
                    return Connect()?.IsSucceeded ?? false;
            }
            // Off the dedicated thread the lock is released first, because Connect runs there.
            return Connect()?.IsSucceeded ?? false;
        }

        /// <summary>
        /// Handles the client's AdsStateChanged event; it can only clear the flag, never set it, so
        /// recovery always goes through Connect.
        /// </summary>
        private void m_AdsClient_AdsStateChanged(object sender, AdsStateChangedEventArgs e)
        {
            if (!m_AdsClient.IsConnected)
                UpdateIsConnected(false);
        }

        /// <summary>
        /// Raises the event only on a real change, on whatever thread made the change, which may be
        /// the dedicated thread or a reader's thread.
        /// </summary>
        private void UpdateIsConnected(bool isConnected)
        {
            if (m_IsConnected != isConnected)
            {
                m_IsConnected = isConnected;
                if (IsConnectedChanged != null)
                    IsConnectedChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Builds one sum-up read request. Two variables of 2 and 8 bytes give a 24-byte command
        /// and a response of 8 error bytes plus 10 data bytes, 18 bytes in total.
        /// </summary>
        private static AdsStream BlockRead(TcAdsClient client, SymbolInfo[] variables)
        {
            // Result: Result for each sum command result (ReservedIndexGroup FFFO / ReservedIndexOffset: Variable count) UInt32
            int writeBufferSize = variables.Length * 4;
            // 3 - sumup command
            using (AdsStream commandStream = new AdsStream(variables.Length * 12))
            {

                using (var commandWriter = new AdsBinaryWriter(commandStream))
                {
                    for (int i = 0; i < variables.Length; i++)
                    {
                        // Variable read:
                        // IndexGroup:	u32		Index Group.
                        // IndexOffset:	u32		Index Offset.
                        // Length:			u32		Length for Read Command (out)

                        commandWriter.Write(variables[i].IndexGroup);
                        // Each variable's triple is written in array order, which fixes the order
                        // of the error codes and data in the response.
                        commandWriter.Write(variables[i].IndexOffset);
                        commandWriter.Write(variables[i].StreamSizeInBytes);
                        // The response size grows by each variable's data size on top of the 4
                        // error bytes per variable.
                        writeBufferSize += variables[i].StreamSizeInBytes;
                    }
                    // Returned to the caller undisposed; GetValuesInternal disposes it.
                    AdsStream valuesStream = new AdsStream(writeBufferSize);
                    long tickCount64 = TickCount64;
                    try
                    {
                        // The index offset argument carries the number of variables in the sum-up
                        // command.
                        client.ReadWrite(0xF080 /* ADSIGRP_SUMUP_READ */, variables.Length, valuesStream, (AdsStream)commandWriter.BaseStream);
                    }
                    catch (Exception ex)
                    {
                        // The elapsed milliseconds are traced and the exception is rethrown, so
                        // the caller marks the read as failed and clears the connected flag.
                        var ticks = TickCount64 - tickCount64;
                        Trace.WriteLine(ex.ToString());
                        Trace.WriteLine("Ellapsed time = " + ticks.ToString(CultureInfo.InvariantCulture));
                        throw;
                    }
                    return valuesStream;
                }
            }
        }

        /// <summary>
        /// Writes the multiple values.
        /// </summary>
        /// <param name="valuesList">The values list.</param>
        /// <param name="maxBlockDataSize">Maximum size of the block data.</param>
        private OnlineOperationResult WriteMultipleValues(IEnumerable<IOnlineValue> valuesList, int maxBlockDataSize)
        {
            // Groups values into blocks whose summed sizes stay within maxBlockDataSize. With a
            // limit of 1500 and sizes 600, 600 and 600, the first two (1200 bytes) are sent
            // together, because adding the third would reach 1800, and the third is sent alone.
            List<IOnlineValue> values = valuesList.ToList();
            List<IOnlineValue> accumulatedValues = new List<IOnlineValue>();
            List<SymbolInfo> accumulatedSymbols = new List<SymbolInfo>();
            int blockCount = 0;
            int offset = 0;
            for (int index = 0; index < values.Count; index++)
            {
                IOnlineValue value = values[index];
                SymbolInfo variable = m_SymbolInfoProvider[value.Description];
                // An unknown symbol stops the write; blocks that were already sent stay written on
                // the PLC.
                if (variable == null)
                    return new OnlineOperationResult("Symbol not found");
                int size = variable.StreamSizeInBytes;
                if ((offset + size) > maxBlockDataSize)
                {
                    // A single value larger than the block size is thrown to the caller instead of
                    // being returned as a failed result.
                    if (accumulatedValues.Count == 0)
                    {
                        throw new NotSupportedException("Value greater than blocksize");
                    }
                    // Sends the full block, stops at the first failed block, then starts a new
                    // block with the current value.
                    OnlineOperationResult result = WriteMultipleValues(accumulatedValues, accumulatedSymbols);
                    if (!result.IsSucceeded) return result;
                    accumulatedValues.Clear();
                    accumulatedSymbols.Clear();
                    offset = 0;
                    blockCount++;
                }
                accumulatedValues.Add(value);
                accumulatedSymbols.Add(variable);
                offset += size;
            }
            // Sends the last partial block, if any values remain.
            if (accumulatedValues.Count > 0)
            {
                OnlineOperationResult result = WriteMultipleValues(accumulatedValues, accumulatedSymbols);
                if (!result.IsSucceeded) return result;
            }
            return OnlineOperationResult.Succeeded;
        }

        /// <summary>
        /// Sends one sum-up write request. Two variables of 4 and 81 bytes give a command of 24
        /// header bytes plus 85 data bytes, 109 bytes, and a response of 8 error bytes.
        /// </summary>
        private OnlineOperationResult WriteMultipleValues(List<IOnlineValue> values, List<SymbolInfo> symbolInfos)
        {
            // Result: Result for each sum command result UInt32
            int writeBufferSize = symbolInfos.Count * 4;
            int commandWriterSize = symbolInfos.Count * 12;
            for (int i = 0; i < symbolInfos.Count; i++)
            {
                SymbolInfo variable = symbolInfos[i];
                commandWriterSize += variable.StreamSizeInBytes;
            }

            // The layout is all headers first, then all data blocks, both in symbol order; the PLC
            // matches them up by position.
            using (AdsStream commandStream = new AdsStream(commandWriterSize))
            {
                using (AdsBinaryWriter commandWriter = new AdsBinaryWriter(commandStream))
                {
                    for (int i = 0; i < symbolInfos.Count; i++)
                    {
                        var variable = symbolInfos[i];
                        commandWriter.Write(variable.IndexGroup);
                        commandWriter.Write(variable.IndexOffset);
                        commandWriter.Write(variable.StreamSizeInBytes);
                    }


                    for (int i = 0; i < symbolInfos.Count; i++)
                    {
                        var value = values[i];
                        var variable = symbolInfos[i];
                        var extValue = value.ExtendedValue;
                        // Without ExtendedValue, the plain Value is converted to the PLC type, and
                        // string types get an empty string.
                        if (extValue == null)
                        {
                            if (variable.DataType == typeof (string) ||
                                variable.DataType == typeof (WString))
                                extValue = "";
                            else
                                extValue = Convert.ChangeType(value.Value, variable.DataType);
                        }
                        else if (variable.DataType == typeof (bool))
                            extValue = GetBoolValue(extValue);
                        else if (variable.DataType.IsPrimitive)
                            extValue = Convert.ChangeType(extValue, variable.DataType);
                        else if (variable.DataType == typeof (string) ||
                                 variable.DataType == typeof (WString))
                            extValue = Convert.ChangeType(extValue, typeof (string), CultureInfo.InvariantCulture);

                        // A WString is encoded as UTF-16 and a string in the ANSI code page, each
                        // padded to the symbol's full stream size and ending in a terminator.
                        if (variable.DataType == typeof (WString))
                        {
                            var newBytes = GetUnicodeBytesFromString((string) extValue ?? "",
                                                                     variable.StreamSizeInBytes);
                            commandWriter.Write(newBytes);
                        }
                        else if (variable.DataType == typeof (string))
                        {
                            var newBytes = GetAnsiBytesFromString((string) extValue ?? "",
                                                                  variable.StreamSizeInBytes);
                            commandWriter.Write(newBytes);
                        }
                        else if (variable.DataType == typeof (DateTime))
                        {
                            commandWriter.Write(GetDateTimeAsBytes((DateTime) extValue));
                        }
                        else
                        {
                            // maxLength equals the value's own marshalled size, so nothing is
                            // truncated; a bool is still sent as one byte.
                            commandWriter.Write(ToByteArray(extValue, Marshal.SizeOf(extValue)));
                        }
                    }
                    try
                    {
                        AdsStream valuesStream = new AdsStream(writeBufferSize);
                        // The call's return code is only traced; LowInstallLevel is treated like
                        // NoError, and the per-variable codes below decide the outcome.
                        var ret = (AdsErrorCode)m_AdsClient.ReadWrite(0xF081 /* ADSIGRP_SUMUP_WRITE */, symbolInfos.Count,
                                                     valuesStream, (AdsStream)commandWriter.BaseStream);
                        if (!(ret == AdsErrorCode.NoError || ret == AdsErrorCode.LowInstallLevel))
                            Trace.WriteLine("BeckhoffAccess.WriteMultipleValues:  Errorcode =" + ret);

                        using (BinaryReader reader = new BinaryReader(valuesStream))
                        {
                            for (int i = 0; i < symbolInfos.Count; i++)
                            {
                                // Any nonzero per-variable code throws; the catch below turns it
                                // into a failed result and clears the connected flag.
                                int error = reader.ReadInt32();
                                if (error != 0)
                                    throw new NotSupportedException(String.Format("Unable to read variable {0} (Error = {1})", i, error));
                            }
                        }

                        return OnlineOperationResult.Succeeded;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.ToString());
                        // A failed block write is treated as a lost connection, so the next access
                        // attempts a reconnect.
                        UpdateIsConnected(false);
                        return new OnlineOperationResult(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Strict conversion: only the values 0 and 1, or the strings "0" and "1", are accepted.
        /// </summary>
        private bool GetBoolValue(object extendedValue)
        {
            if (extendedValue == null)
                throw new NotSupportedException();
            if (extendedValue is string)
            {
                var stringValue = ((string)extendedValue);
                if (stringValue == "1")
                    return true;
                if (stringValue == "0")
                    return false;
                throw new NotSupportedException();
            }
            // Other types go through an int conversion: true becomes 1, 2.0 becomes 2 and throws,
            // and "yes" fails inside ChangeType.
            var val = (int)Convert.ChangeType(extendedValue, typeof(int), CultureInfo.InvariantCulture);
            if (val == 0)
                return false;
            if (val == 1)
                return true;
            throw new NotSupportedException();
        }

        /// <summary>
        /// Fills a zeroed buffer of lengthInBytes bytes and keeps room for a two-byte terminator.
        /// With 10 bytes and "HelloWorld", 4 characters fill bytes 0 to 7 and bytes 8 and 9 end the
        /// string.
        /// </summary>
        public static byte[] GetUnicodeBytesFromString(string str, int lengthInBytes)
        {
            var newBytes = new byte[lengthInBytes];
            int len;
            if (String.IsNullOrEmpty(str))
                len = 0;
            else
            {
                // The even-length rule is only checked for non-empty strings; an empty string with
                // an odd length still passes.
                if ((lengthInBytes % 2) == 1)
                    throw new NotSupportedException("must always be an even number");
                len = str.Length;
                if (len >= (lengthInBytes / 2))
                    len = (lengthInBytes / 2) - 1;
                Encoding.Unicode.GetBytes(str, 0, len, newBytes, 0);
            }
            // For an empty string len is 0, so bytes 0 and 1 form the terminator; the buffer must
            // therefore hold at least 2 bytes.
            newBytes[((len + 1) * 2) - 2] = 0;
            newBytes[((len + 1) * 2) - 1] = 0;
            return newBytes;
        }

        /// <summary>
        /// Writes at most lengthInBytes minus 1 characters in the system ANSI code page, then a
        /// zero byte. With 5 bytes and "abcdef", "abcd" fills bytes 0 to 3 and byte 4 is the
        /// terminator.
        /// </summary>
        public static byte[] GetAnsiBytesFromString(string str, int lengthInBytes)
        {
            var newBytes = new byte[lengthInBytes];
            int len;
            if (String.IsNullOrEmpty(str))
                len = 0;
            else
            {
                len = str.Length;
                if (len >= lengthInBytes)
                    len = lengthInBytes - 1;
                Encoding.Default.GetBytes(str, 0, len, newBytes, 0);
            }
            newBytes[len] = 0;
            return newBytes;
        }

        /// <summary>
        /// Gets the string from unicode bytes.
        /// </summary>
        /// <param name="bytes">The unicode bytes.</param>
        /// <returns>Retrieved unicode string</returns>
        public static string GetUnicodeBytesToString(byte[] bytes)
        {
            // Decodes the bytes as UTF-16 and cuts the text at the first NUL character; without
            // one, the whole text is returned.
            var chars = Encoding.Unicode.GetChars(bytes);
            int len = chars.Length;
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] == 0)
                {
                    len = i;
                    break;
                }
            }
            return new string(chars, 0, len);
        }

        /// <summary>
        /// Gets the string from ansi bytes.
        /// </summary>
        /// <param name="bytes">The ansi bytes.</param>
        /// <returns>Ansi string</returns>
        public static string GetAnsiBytesToString(byte[] bytes)
        {
            // Same cut at the first NUL character, decoded with the system ANSI code page.
            var chars = Encoding.Default.GetChars(bytes);
            int len = chars.Length;
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] == 0)
                {
                    len = i;
                    break;
                }
            }
            return new string(chars, 0, len);
        }

        #endregion

        /// <summary>
        /// Owns one STA thread that runs a Dispatcher loop; Invoke blocks the caller until the
        /// delegate has run on that thread.
        /// </summary>
        sealed class BeckhoffThreadHolder : IDisposable
        {
            /// <summary>
            /// Signalled once the dispatcher is captured and never reset, so every later wait
            /// returns at once.
            /// </summary>
            private readonly ManualResetEvent m_Event;
            private Dispatcher m_ThreadDispatcher;
            private readonly Thread m_Thread;

            /// <summary>
            /// True only on the dedicated thread; the driver checks it to avoid invoking onto its
            /// own thread.
            /// </summary>
            internal bool IsOwnThread { get { return Thread.CurrentThread == m_Thread; } }

            internal BeckhoffThreadHolder()
            {
                Thread staThread = new Thread(Run);
                m_Thread = staThread;
                // The apartment state must be set before Start, which is why it comes before the
                // thread is started.
                staThread.SetApartmentState(ApartmentState.STA);
                m_Event = new ManualResetEvent(false);
                staThread.Start();
            }

            private void Run()
            {
                // CurrentDispatcher creates the dispatcher for this new thread; it is published
                // before the event is set.
                m_ThreadDispatcher = Dispatcher.CurrentDispatcher;
                m_Event.Set();
                // Blocks and pumps queued work until Dispose asks for shutdown.
                Dispatcher.Run();
            }

            internal void Invoke(Delegate method)
            {
                // Waiting first ensures the dispatcher field is set before the first call uses it.
                m_Event.WaitOne();
                // Send is the highest priority, and a call made on the dispatcher thread itself
                // runs inline, which the driver's re-entrant paths rely on.
                m_ThreadDispatcher.Invoke(DispatcherPriority.Send, method);
            }

            /// <summary>
            /// Only queues the shutdown and does not join the thread; any exception here is
            /// swallowed.
            /// </summary>
            public void Dispose()
            {
                try
                {
                    m_Event.WaitOne();
                    m_ThreadDispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
                    m_Event.Dispose();
                }
                catch (Exception)
                {
                    //ignore
                }
            }
        }

    }
}
