/*
 * Hosts a local WCF service that forwards endpoint read, write and data-table requests to
 * application event handlers. DataPointRequestListener.Start creates a
 * NetTcpHttpServiceHostManager, which probes loopback ports from 49200 upward and opens a
 * ServiceHost around an EndPointAccessService wired back to the listener. For each call the
 * service wraps every requested address in a NativeAccess.DataPoint and passes the list to the
 * listener. The listener raises its event either directly or through the creating thread's
 * SynchronizationContext. The service then reads back what handlers filled in and builds result
 * arrays in request order. A handler marks a point as found by setting its Value; points left
 * unset come back as DataPointNotFound.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndpointAccessAdapter.WindowsApplication.Library
{
  /// <summary>
  /// Pairs an application data point with a language or user string; two instances are equal only
  /// when both the string and the data point match.
  /// </summary>
  public class ModifiedDataPoint
  {
    internal ApplicationDataPoint ApplicationDataPoint { get; }
    public string LanguageOrUser { get; }
    public string Name => ApplicationDataPoint.Name;
    internal ModifiedDataPoint(ApplicationDataPoint applicationDataPoint, string languageOrUser)
    {
      // Rejecting null here lets Name dereference ApplicationDataPoint without a check.
      if (applicationDataPoint == null) throw new ArgumentNullException(nameof(applicationDataPoint));
      ApplicationDataPoint = applicationDataPoint;
      LanguageOrUser = languageOrUser;
    }
    public override bool Equals(object obj)
    {
      var other = obj as ModifiedDataPoint;
      if (other == null) return false;
      return Equals(other);
    }
    private bool Equals(ModifiedDataPoint other)
    {
      // Casting to object makes the call go through the virtual object.Equals, so
      // ApplicationDataPoint's own override (if any) decides identity.
      return string.Equals(LanguageOrUser, other.LanguageOrUser) && ((object)ApplicationDataPoint).Equals((object)other.ApplicationDataPoint);
    }
    public override int GetHashCode()
    {
      // Combines three hashes with the multiply-by-397 and XOR pattern; Name derives from
      // ApplicationDataPoint, so instances that are equal under Equals hash equally whenever
      // ApplicationDataPoint's hash agrees with its Equals.
      return ((((LanguageOrUser != null ? LanguageOrUser.GetHashCode() : 0) * 397) ^ (Name != null ? Name.GetHashCode() : 0)) * 397) ^ (ApplicationDataPoint != null ? ApplicationDataPoint.GetHashCode() : 0);
    }
  }

  public class UpdateDataPointsRequestedEventArgs : EventArgs
  {
    public FullyQualifiedDataPoint[] AffectedDataPoints {
      get;
    }

    /// <summary>
    /// Stores the caller's array reference as is, so later changes to that array show through
    /// AffectedDataPoints.
    /// </summary>
    internal UpdateDataPointsRequestedEventArgs(FullyQualifiedDataPoint[] dataPoints)
    {
      AffectedDataPoints = dataPoints;
    }
  }
}

namespace BrideVik.EndpointAccessAdapter.WindowsApplication.Library.NativeAccess
{
  /// <summary>
  /// One request slot handed to handlers. Read slots start empty and accept a Value; write slots
  /// carry the client's value and reject assignment.
  /// </summary>
  public class DataPoint
  {
    private object m_Value;

    protected internal bool IsSetValueAllowed { get; protected set; }
    protected internal bool IsValueSet { get; protected set; }

    public string Address { get; private set; }

    /// <summary>
    /// Chaining runs this(address, null) first, which sets IsSetValueAllowed to false; this body
    /// then sets it back to true. That order is what makes read slots settable.
    /// </summary>
    internal DataPoint(string address)
      : this(address, null)
    {
      IsSetValueAllowed = true;
      Address = address;
    }

    /// <summary>
    /// Write-side constructor: the handler may only read the supplied value, and IsValueSet stays
    /// false.
    /// </summary>
    internal DataPoint(string address, string simpleValue)
    {
      IsSetValueAllowed = false;
      Address = address;
      m_Value = simpleValue;
    }

    public object Value
    {
      get {
        return m_Value;
      }
      // Any assignment, including null, marks the slot as set; EndPointAccessService turns that
      // flag into Valid versus DataPointNotFound.
      set {
        if (!IsSetValueAllowed)
          throw new NotSupportedException("Only read allowed here");
        IsValueSet = true;
        m_Value = value;
      }
    }
  }

  /// <summary>
  /// Public entry point for applications: they subscribe to its three events, and the service
  /// reaches it only through the explicit IInternalDataRequestListener members below.
  /// </summary>
  public sealed class DataPointRequestListener : IDisposable, Internal.IInternalDataRequestListener
  {
    private readonly SynchronizationContext m_CallerSynchronizationContext;
    private readonly string m_PipeName;
    private readonly bool m_ForceEventsInCallerThread;

    private Internal.IServiceHostManager m_ServiceHostManager;

    public event EventHandler<DataPointsEventArgs> ReadValuesRequested;
    public event EventHandler<WriteDataPointsEventArgs> WriteValuesRequested;
    public event EventHandler<DataTableDataPointsEventArgs> ReadDataTablesRequested;

    public string ChannelName => m_PipeName;

    public DataPointRequestListener(string channelName, bool forceEventsInCallerThread = true)
    {
      if (channelName == null) throw new ArgumentNullException(nameof(channelName));
      // Captures the constructing thread's context; construct on the UI thread to have handlers
      // run there.
      m_CallerSynchronizationContext = SynchronizationContext.Current;
      m_PipeName = channelName;
      // Marshalling happens only when requested and a context was present; otherwise events fire
      // on the WCF worker thread that received the call.
      m_ForceEventsInCallerThread = forceEventsInCallerThread && m_CallerSynchronizationContext != null;
    }

    /// <summary>
    /// Stop runs first, so calling Start again replaces the host instead of opening a second one;
    /// lock(this) is re-entrant, so Stop's own lock does not block.
    /// </summary>
    public void Start()
    {
      lock (this) {
        Stop();

        // The TCP manager is the one used here; the HTTP and named-pipe managers implement the
        // same IServiceHostManager contract.
        m_ServiceHostManager = new Internal.NetTcpHttpServiceHostManager();
        m_ServiceHostManager.CreateServiceHost(m_PipeName, this);
      }
    }

    public void Stop()
    {
      lock (this) {
        if (m_ServiceHostManager != null) {
          m_ServiceHostManager.Dispose();
          m_ServiceHostManager = null;
        }
      }
    }

    /// <summary>
    /// Only tears the host down; Start can still be called afterwards and will create a new one.
    /// </summary>
    public void Dispose()
    {
      lock (this) {
        Stop();
      }
    }

    void Internal.IInternalDataRequestListener.ReadValues(IEnumerable<DataPoint> dataPoints, string languageId, string userId)
    {
      var args = new DataPointsEventArgs(dataPoints, languageId, userId);
      // Send waits until the captured context has run the handler, so values are filled in before
      // the service reads them back.
      if (m_ForceEventsInCallerThread) {
        m_CallerSynchronizationContext.Send(InvokeReadValuesRequested, args);
        return;
      }
      InvokeReadValuesRequested(args);
    }

    void Internal.IInternalDataRequestListener.ReadDataTables(IEnumerable<DataTableDataPoint> dataPoints, string languageId, string userId)
    {
      var args = new DataTableDataPointsEventArgs(dataPoints, languageId, userId);
      if (m_ForceEventsInCallerThread) {
        m_CallerSynchronizationContext.Send(InvokeReadDataTablesRequested, args);
        return;
      }
      InvokeReadDataTablesRequested(args);
    }

    /// <summary>
    /// HasWriteErrors is one flag shared by all subscribers, so its final value comes from
    /// whichever handler set it last; true makes the service report "Write errors".
    /// </summary>
    bool Internal.IInternalDataRequestListener.WriteValues(IEnumerable<DataPoint> dataPoints, string languageId, string userId)
    {
      var args = new WriteDataPointsEventArgs(dataPoints, languageId, userId);

      if (m_ForceEventsInCallerThread) {
        m_CallerSynchronizationContext.Send(InvokeWriteValuesRequested, args);
      }
      else {
        InvokeWriteValuesRequested(args);
      }

      return !args.HasWriteErrors;
    }

    private void InvokeReadValuesRequested(object args)
    {
      // Copying the delegate to a local keeps it from becoming null between the check and the call
      // if another thread unsubscribes.
      var handler = ReadValuesRequested;
      if (handler != null) {
        handler(this, (DataPointsEventArgs) args);
      }
    }

    private void InvokeWriteValuesRequested(object args)
    {
      var handler = WriteValuesRequested;
      if (handler != null) {
        handler(this, (WriteDataPointsEventArgs) args);
      }
    }

    private void InvokeReadDataTablesRequested(object args)
    {
      var handler = ReadDataTablesRequested;
      if (handler != null) {
        handler(this, (DataTableDataPointsEventArgs) args);
      }
    }
  }

  public class DataPointsEventArgs : EventArgs
  {
    /// <summary>
    /// This is the same list instance the service reads back from, so handlers report results by
    /// setting Value on these items.
    /// </summary>
    public IEnumerable<DataPoint> DataPoints { get; }
    public string LanguageId { get; private set; }
    public string User { get; }

    internal DataPointsEventArgs(IEnumerable<DataPoint> dataPoints, string languageId, string user)
    {
      if (dataPoints == null) throw new ArgumentNullException(nameof(dataPoints));
      DataPoints = dataPoints;
      LanguageId = languageId;
      User = user;
    }
  }

  /// <summary>
  /// Data-table slot. Handlers set Value to an IEnumerable&lt;string[]&gt; of rows, plus
  /// ModificationId and AreAdded; setting any of the three marks the slot as found.
  /// </summary>
  public class DataTableDataPoint : DataPoint
  {
    private bool m_AreAdded;
    private string m_ModificationId;

    /// <summary>
    /// The modification id the client last received; CreateEndPointDataTableValueResult compares it
    /// with ModificationId to decide whether rows are sent.
    /// </summary>
    public string LastModificationId { get; }
    internal DataTableDataPoint(string address, string lastModificationId)
      : base(address)
    {
      // Repeats what the base read constructor already set, so Value stays assignable for rows.
      IsSetValueAllowed = true;
      LastModificationId = lastModificationId;
    }

    public string ModificationId {
      get {
        return m_ModificationId;
      }
      set {
        IsValueSet = true;
        m_ModificationId = value;
      }
    }

    public bool AreAdded {
      get {
        return m_AreAdded;
      }
      set {
        IsValueSet = true;
        m_AreAdded = value;
      }
    }
  }

  public class DataTableDataPointsEventArgs : EventArgs
  {
    public IEnumerable<DataTableDataPoint> DataPoints { get; }
    public string LanguageId { get; private set; }
    public string User { get; }

    internal DataTableDataPointsEventArgs(IEnumerable<DataTableDataPoint> dataPoints, string languageId, string user)
    {
      if (dataPoints == null) throw new ArgumentNullException(nameof(dataPoints));
      DataPoints = dataPoints;
      LanguageId = languageId;
      User = user;
    }
  }

  public class WriteDataPointsEventArgs : DataPointsEventArgs
  {
    /// <summary>
    /// Handlers set this to true to fail the whole write; no per-point result is returned.
    /// </summary>
    public bool HasWriteErrors { get; set; }

    internal WriteDataPointsEventArgs(IEnumerable<DataPoint> dataPoints, string languageId, string user)
      : base(dataPoints, languageId, user)
    {
    }
  }
}

namespace BrideVik.EndpointAccessAdapter.WindowsApplication.Library.Internal
{
  /// <summary>
  /// View of the listener used by EndPointAccessService; each method returns only after handlers
  /// have run.
  /// </summary>
  internal interface IInternalDataRequestListener
  {
    string ChannelName { get; }

    void ReadValues(IEnumerable<NativeAccess.DataPoint> dataPoints, string languageId, string userId);
    void ReadDataTables(IEnumerable<NativeAccess.DataTableDataPoint> dataPoints, string languageId, string userId);
    bool WriteValues(IEnumerable<NativeAccess.DataPoint> dataPoints, string languageId, string userId);
  }

  internal interface IServiceHostManager : IDisposable
  {
    void CreateServiceHost(string channelName, IInternalDataRequestListener dataPointServer);
  }

  /// <summary>
  /// Lets clients query versions and the channel name as JSON over HTTP GET.
  /// </summary>
  [ServiceContract]
  public interface IWindowsApplicationAdapterInterfaceVersion
  {
    [OperationContract]
    [WebGet(RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
    string GetInterfaceVersion();

    [OperationContract]
    [WebGet(RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
    string GetLibraryVersion();

    [OperationContract]
    [WebGet(RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
    string GetChannelName();
  }

  /// <summary>
  /// One service instance serves all calls concurrently. UseSynchronizationContext=false stops WCF
  /// from marshalling calls itself, which leaves thread choice to the listener.
  /// </summary>
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
  internal sealed class EndPointAccessService : IWindowsApplicationEndPointAccess, IEndPointAccess, IDataTableEndPointAccess, IWindowsApplicationAdapterInterfaceVersion
  {
    private readonly IInternalDataRequestListener m_DataPointRequestListener;

    public EndPointAccessService(IInternalDataRequestListener dataPointRequestListener)
    {
      if (dataPointRequestListener == null) throw new ArgumentNullException(nameof(dataPointRequestListener));
      m_DataPointRequestListener = dataPointRequestListener;
    }

    /// <summary>
    /// Builds one settable slot per requested address and passes the whole list to the listener,
    /// then maps the slots back one-to-one in request order. A handler exception becomes an error
    /// result with no Values.
    /// </summary>
    public EndPointReadValuesResult ReadValues(EndPointReadValuesRequest request)
    {
      var dataPoints = new List<NativeAccess.DataPoint>();

      foreach(var dataPoint in request.DataPoints)
      {
        var readDataPoint = new NativeAccess.DataPoint(dataPoint.DataPointAddress);
        dataPoints.Add(readDataPoint);
      }

      try {
        m_DataPointRequestListener.ReadValues(dataPoints, request.LanguageId, request.User);
      }
      catch (Exception ex) {
        return new EndPointReadValuesResult { Result = CreateErrorResult(ex.Message) };
      }

      // The cast requires handlers to set string or null values; it sits outside the try, so any
      // other type throws out of this method.
      var values = dataPoints.Select(
        a => new DataPointValueResult
        {
          Value = (string) a.Value,
          AccessState = a.IsValueSet ? DataPointAccessState.Valid : DataPointAccessState.DataPointNotFound
        }).ToArray();

      return new EndPointReadValuesResult { Result = CreateSucceededResult(), Values = values };
    }

    /// <summary>
    /// Results are matched to request.DataPoints by index i, which relies on the slots list being
    /// built in the same order just above.
    /// </summary>
    public EndPointReadDataTablesResult ReadDataTables(EndPointReadDataTablesRequest request)
    {
      var dataPoints = new List<NativeAccess.DataTableDataPoint>();

      foreach (var dataPoint in request.DataPoints) {
        var readDataPoint = new NativeAccess.DataTableDataPoint(dataPoint.DataPointAddress, dataPoint.LastModificationId);
        dataPoints.Add(readDataPoint);
      }

      try {
        m_DataPointRequestListener.ReadDataTables(dataPoints, request.LanguageId, request.User);
      }
      catch (Exception ex) {
        return new EndPointReadDataTablesResult { Result = CreateErrorResult(ex.Message) };
      }

      var result = new EndPointDataTableValueResult[dataPoints.Count];
      for (int i = 0; i < dataPoints.Count; i++) {
        var requestedDataPoint = request.DataPoints[i];
        var dataPoint = dataPoints[i];
        result[i] = CreateEndPointDataTableValueResult(requestedDataPoint, dataPoint);
      }

      return new EndPointReadDataTablesResult { Result = CreateSucceededResult(), Values = result };
    }

    /// <summary>
    /// Decision per table. Take a client with LastModificationId "7". A handler setting
    /// ModificationId "7" gives NoModifications and no table. "8" with AreAdded gives
    /// NewRowsAppended with only the handler's rows. "8" without AreAdded gives Reset with the full
    /// rows. Missing rows give Error. An untouched slot gives DataPointNotFound.
    /// </summary>
    private EndPointDataTableValueResult CreateEndPointDataTableValueResult(EndPointDataTableDataPoint requestedDataPoint, NativeAccess.DataTableDataPoint dataPoint)
    {
      var accessState = dataPoint.IsValueSet ? DataPointAccessState.Valid : DataPointAccessState.DataPointNotFound;
      var modificationId = dataPoint.ModificationId;
      var modificationType = EndPointDataTableModificationType.NoModifications;
      EndPointDataTable dataTable = null;

      // The as-cast yields null for a Value of any other shape, which leads to the Error state
      // below.
      var rows = dataPoint.Value as IEnumerable<string[]>;

      if (accessState == DataPointAccessState.Valid) {
        // Only equal, non-empty ids count as up to date; a null or empty id always sends a table,
        // even when the client's id is also empty.
        if (modificationId == requestedDataPoint.LastModificationId && !string.IsNullOrEmpty(modificationId)) {
          modificationType = EndPointDataTableModificationType.NoModifications;
        }
        else {
          // Once the state is Error, neither branch below builds a table, so the result carries
          // NoModifications and a null DataTable.
          if (rows == null) {
            accessState = DataPointAccessState.Error;
          }

          if (dataPoint.AreAdded && rows != null) {
            modificationType = EndPointDataTableModificationType.NewRowsAppended;
            dataTable = new EndPointDataTable
            {
              Rows = rows.Select(a => new EndPointDataTableRow {Items = a}).ToArray()
            };
          }
          else if (accessState == DataPointAccessState.Valid) {
            modificationType = EndPointDataTableModificationType.Reset;
            dataTable = new EndPointDataTable
            {
              Rows = rows != null ? rows.Select(a => new EndPointDataTableRow { Items = a }).ToArray() : null
            };
          }
        }
      }

      // ModificationId is returned as the handler set it (possibly null), even for Error or
      // DataPointNotFound.
      return new EndPointDataTableValueResult { AccessState = accessState, DataTable = dataTable, ModificationId = modificationId, ModificationType = modificationType};
    }

    /// <summary>
    /// Wraps each client value in a read-only slot; handlers read Value and signal failure only
    /// through HasWriteErrors.
    /// </summary>
    public EndPointOperationResult WriteValues(EndPointWriteValuesRequest request)
    {
      var dataPoints = new List<NativeAccess.DataPoint>();

      foreach(var dataPointAndValue in request.DataPointValues)
      {
        var readDataPoint = new NativeAccess.DataPoint(dataPointAndValue.DataPoint.DataPointAddress, dataPointAndValue.Value);
        dataPoints.Add(readDataPoint);
      }

      try {
        if (!m_DataPointRequestListener.WriteValues(dataPoints, request.LanguageId, request.User)) {
          return CreateErrorResult("Write errors");
        }
      }
      catch (Exception ex) {
        return CreateErrorResult(ex.Message);
      }

      return CreateSucceededResult();
    }

    public string GetInterfaceVersion()
    {
      return WindowsApplicationInterfaceVersion.InterfaceVersion.ToString();
    }

    public string GetLibraryVersion()
    {
      // Reads the file version of the assembly holding this code from its file on disk.
      return FileVersionInfo.GetVersionInfo(
        Assembly.GetExecutingAssembly().Location
      ).FileVersion;
    }

    public string GetChannelName() => m_DataPointRequestListener.ChannelName;

    private static EndPointOperationResult CreateErrorResult(string errorMessage)
    {
      return new EndPointOperationResult {IsSucceeded = false, ErrorMessage = errorMessage};
    }

    private static EndPointOperationResult CreateSucceededResult()
    {
      return new EndPointOperationResult {IsSucceeded = true };
    }
  }

  /// <summary>
  /// Serves the endpoint over plain HTTP on a free loopback port, at the relative address
  /// channelName/interface-name, with no security.
  /// </summary>
  internal sealed class LocalHttpServiceHostManager : IServiceHostManager
  {
    private ServiceHost m_ServiceHost;

    public void CreateServiceHost(string channelName, IInternalDataRequestListener dataPointServer)
    {
      lock (this) {
        if (m_ServiceHost != null) {
          CloseServiceHost();
        }

        var localPortListenUri = new Uri(InternalConstants.GetHttpUri(GetFreePort()));

        m_ServiceHost = new WebServiceHost(new EndPointAccessService(dataPointServer), new[] { localPortListenUri });
        var binding = new WebHttpBinding();
        binding.Security.Mode = WebHttpSecurityMode.None;
        m_ServiceHost.AddServiceEndpoint(typeof (IWindowsApplicationEndPointAccess), binding,
          channelName + "/" + typeof(IWindowsApplicationEndPointAccess).Name);

        m_ServiceHost.Open();
      }
    }

    /// <summary>
    /// Abort drops the host at once without waiting for pending calls; its exceptions are swallowed
    /// so the field is always cleared.
    /// </summary>
    public void CloseServiceHost()
    {
      lock (this) {
        if (m_ServiceHost != null) {
          try {
            m_ServiceHost.Abort();
          }
          catch (Exception) {
          }
          m_ServiceHost = null;
        }
      }
    }

    public void Dispose()
    {
      CloseServiceHost();
    }

    private static int GetFreePort()
    {
      var startPort = InternalConstants.LocalHttpStartPort;

      for (int main = startPort; main < startPort + 100; main++) {
        try {
          var tcpListener = new TcpListener(IPAddress.Parse("127.0.0.1"), main);
          tcpListener.Start();
          var freePort = ((IPEndPoint) tcpListener.LocalEndpoint).Port;
          tcpListener.Stop();
          return freePort;
        }
        catch (Exception) {
        }
      }
      throw new NotSupportedException("No free port found");
    }
  }

  internal sealed class NetNamedPipeServiceHostManager : IServiceHostManager
  {
    private ServiceHost m_ServiceHost;

    public void CreateServiceHost(string pipeName, IInternalDataRequestListener dataPointServer)
    {
      lock (this) {
        if (m_ServiceHost != null) {
          CloseServiceHost();
        }

        var localPortListenUri = new Uri(string.Format(InternalConstants.NetPipeBasePath, "localhost")
          + "/" + pipeName);

        var serviceInstance = new EndPointAccessService(dataPointServer);

        m_ServiceHost = new ServiceHost(serviceInstance, new[] { localPortListenUri });

        // Gives each of open, close, send and receive a five-second timeout; the int.MaxValue
        // message size lets large payloads through.
        const int openTimeout = 5;
        var netNamedPipeBinding = new NetNamedPipeBinding
        {
          MaxReceivedMessageSize = int.MaxValue,
          OpenTimeout = new TimeSpan(0, 0, openTimeout),
          CloseTimeout = new TimeSpan(0, 0, openTimeout),
          SendTimeout = new TimeSpan(0, 0, openTimeout),
          ReceiveTimeout = new TimeSpan(0, 0, openTimeout)
        };

        // Turns off both message-level and transport-level protection on the pipe.
        netNamedPipeBinding.Security.Mode = NetNamedPipeSecurityMode.None;
        netNamedPipeBinding.Security.Transport.ProtectionLevel =
          System.Net.Security.ProtectionLevel.None;

        m_ServiceHost.AddServiceEndpoint(typeof(IWindowsApplicationEndPointAccess), netNamedPipeBinding,
          typeof(IWindowsApplicationEndPointAccess).Name);


        m_ServiceHost.Open();
      }
    }

    public void CloseServiceHost()
    {
      lock (this) {
        if (m_ServiceHost != null) {
          try {
            m_ServiceHost.Abort();
          }
          catch (Exception) {
          }
          m_ServiceHost = null;
        }
      }
    }

    public void Dispose()
    {
      CloseServiceHost();
    }
  }

  /// <summary>
  /// TCP variant used by DataPointRequestListener. Ports picked but not yet opened are tracked in a
  /// static list shared by every instance in the process, so two managers starting together do not
  /// pick the same port.
  /// </summary>
  internal sealed class NetTcpHttpServiceHostManager : IServiceHostManager
  {
    private static readonly List<int> m_ReservedPorts = new List<int>();

    private ServiceHost m_ServiceHost;

    private ManualResetEvent m_OpenedEvent;
    private int? m_Port;

    public void CreateServiceHost(string channelName, IInternalDataRequestListener dataPointServer)
    {
      // Locking the static list serializes CreateServiceHost across all instances; the nested lock
      // on the same object is re-entrant and does not block.
      lock (m_ReservedPorts) {
        if (m_ServiceHost != null) {
          CloseServiceHost();
        }
        // The port stays reserved until the host's Opened event fires; after that the probe in
        // GetFreePort fails on it because it is bound.
        m_Port = GetFreePort();
        lock(m_ReservedPorts) {
          if (!m_ReservedPorts.Contains(m_Port.Value)) {
            m_ReservedPorts.Add(m_Port.Value);
          }
        }
        var localPortListenUri = new Uri(InternalConstants.GetTcpUri(m_Port.Value));

        m_ServiceHost = new ServiceHost(new EndPointAccessService(dataPointServer), new[] { localPortListenUri });
        var binding = new NetTcpBinding();
        binding.Security.Mode = SecurityMode.None;
        m_ServiceHost.AddServiceEndpoint(typeof(IWindowsApplicationEndPointAccess), binding,
          channelName + "/" + typeof(IWindowsApplicationEndPointAccess).Name);

        m_OpenedEvent = new ManualResetEvent(false);

        // Subscribing before Open ensures the handler sees the transition to opened.
        m_ServiceHost.Opened += m_ServiceHost_Opened;
        m_ServiceHost.Open();
      }
    }

    /// <summary>
    /// Releases this instance's reservation once the host is listening and signals m_OpenedEvent;
    /// an exception from Set, for example after the event is disposed, is ignored.
    /// </summary>
    void m_ServiceHost_Opened(object sender, EventArgs e)
    {
      lock (m_ReservedPorts) {
        if (m_Port != null) {
          m_ReservedPorts.Remove(m_Port.Value);
        }
      }

      try {
        m_OpenedEvent.Set();
      }
      catch (Exception) { }
    }

    public void CloseServiceHost()
    {
      lock (this) {
        if (m_ServiceHost != null) {
          try {
            m_ServiceHost.Abort();
          }
          catch (Exception) {
          }
          m_ServiceHost = null;
        }
      }
    }

    /// <summary>
    /// Disposes the opened event before aborting the host; errors from disposing are ignored.
    /// </summary>
    public void Dispose()
    {
      if (m_OpenedEvent != null) {
        try {
          m_OpenedEvent.Dispose();
        }
        catch (Exception) {
        }
      }

      CloseServiceHost();
    }

    /// <summary>
    /// Same probe as the HTTP manager, but skips ports other instances have reserved and not yet
    /// opened.
    /// </summary>
    private static int GetFreePort()
    {
      var startPort = InternalConstants.LocalHttpStartPort;

      for (int main = startPort; main < startPort + 100; main++) {
        try {
          lock (m_ReservedPorts) {
            if (m_ReservedPorts.Contains(main)) {
              continue;
            }
          }
          var tcpListener = new TcpListener(IPAddress.Parse("127.0.0.1"), main);
          tcpListener.Start();
          var freePort = ((IPEndPoint) tcpListener.LocalEndpoint).Port;
          tcpListener.Stop();
          return freePort;
        }
        catch (Exception) {
        }
      }
      throw new NotSupportedException("No free port found");
    }
  }

  /// <summary>
  /// AssemblyVersion holds the same value as AssemblyInfoConstants.CurrentVersion.
  /// </summary>
  public static class InternalConstants
  {
    public const string NetPipeBasePath = "net.pipe://{0}/Unified_E_WindowsApplicationAdapter";
    public const int LocalHttpStartPort = 49200;
    public const string AssemblyVersion = "3.2.0.0";

    public static string GetHttpUri(int port)
    {
      return "http://127.0.0.1:" + port.ToString(CultureInfo.InvariantCulture);
    }

    public static string GetTcpUri(int port)
    {
      return "net.tcp://127.0.0.1:" + port.ToString(CultureInfo.InvariantCulture);
    }
  }

  public static class WindowsApplicationInterfaceVersion
  {
    public static readonly Version InterfaceVersion = new Version(1, 5, 0, 0);
  }
}
