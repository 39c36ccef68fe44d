/*
 * Builds the system end points for messages and recipes and presents each one through the same
 * adapter interfaces as other end points. The container creates a MessagesEndPointAccess and then
 * a RecipesEndPointAccess, wraps each one and keeps the wrappers in that order. Start starts only
 * the messages access, and CreateSystemDataPointInfos turns each wrapper's supported data points
 * into DataPointInfo objects bound to that wrapper. Each wrapper forwards reads, writes and
 * data-table reads to the inner access when it implements the matching interface, and returns an
 * error result when it does not. Connection and usage members report a fixed, always-connected
 * state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.Standard.MessageHandling;
using BrideVik.ApplicationServer.Standard.MessageHandling.EmailNotification;
using BrideVik.ApplicationServer.Standard.OperatorDevices;
using BrideVik.ApplicationServer.Standard.RecipeHandling;
using BrideVik.ApplicationServer.Standard.ScriptDataPoints;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.ApplicationServer.Standard.SystemEndPointAdapters
{
  public sealed class SystemEndPointAdapterContainer : IOperatorDeviceAccess, IGrantedPushNotificationSupport, IDisposable
  {
    private readonly List<SystemEndPointAdapterWrapper> m_SystemEndPointAdapters;
    private readonly ReadOnlyObservableCollection<IOperatorDevice> m_Users;
    private readonly MessagesEndPointAccess m_MessagesEndPointAccess;
    private readonly RecipesEndPointAccess m_RecipesEndPointAccess;

    /// <summary>
    /// Forwards to the messages access, which the constructor creates, so this is usable as soon as
    /// construction finishes.
    /// </summary>
    public ILogMessageEventNotifier LogMessageEventNotifier => m_MessagesEndPointAccess.LogMessageEventNotifier;

    public SystemEndPointAdapterContainer(
      [NotNull] SqliteArchiveContext archiveContext,
      CsvFilesArchiveContext csvFilesContext,
      EmailDispatcherContext emailDispatcherContext,
      PushNotificationContext pushNotificationContext,
      MessagesData messagesData,
      [NotNull] IRecipeManagerProvider recipeManagerProvider,
      IDiagnosisAccess diagnosisAccess,
      ReadOnlyObservableCollection<IOperatorDevice> users = null)
    {
      if (archiveContext == null) { throw new ArgumentNullException(nameof(archiveContext)); }
      if (recipeManagerProvider == null) { throw new ArgumentNullException(nameof(recipeManagerProvider)); }
      m_Users = users;
      m_SystemEndPointAdapters = new List<SystemEndPointAdapterWrapper>();
      m_MessagesEndPointAccess = new MessagesEndPointAccess(
       archiveContext,
       csvFilesContext,
       emailDispatcherContext,
       pushNotificationContext,
       messagesData,
       diagnosisAccess);
      // Wrappers are made with the default ownership flag of true, so disposing the container also
      // disposes the messages and recipes accesses.
      m_SystemEndPointAdapters.Add(new SystemEndPointAdapterWrapper(m_MessagesEndPointAccess, diagnosisAccess));
      m_RecipesEndPointAccess = new RecipesEndPointAccess(diagnosisAccess, recipeManagerProvider);
      m_SystemEndPointAdapters.Add(new SystemEndPointAdapterWrapper(m_RecipesEndPointAccess, diagnosisAccess));

      // A null users argument is replaced with an empty read-only collection, so OperatorDevices
      // is never null.
      if (m_Users == null)
      {
        m_Users = new ReadOnlyObservableCollection<IOperatorDevice>(new ObservableCollection<IOperatorDevice>());
      }
    }

    public void Dispose()
    {
      foreach (SystemEndPointAdapterWrapper wrapper in m_SystemEndPointAdapters)
      {
        wrapper.Dispose();
      }
    }


    /// <summary>Starts the messages end point access.</summary>
    public void Start(
      [NotNull] ScriptDataPointContext scriptDataPointContext,
      MessagesData messagesData,
      [NotNull] IReadOnlyDictionary<string, DataPointInfo> dataPointInfos)
    {
      if (scriptDataPointContext == null) { throw new ArgumentNullException(nameof(scriptDataPointContext)); }
      if (dataPointInfos == null) { throw new ArgumentNullException(nameof(dataPointInfos)); }
      // Passes the container itself as the operator-device access.
      m_MessagesEndPointAccess.Start(scriptDataPointContext, messagesData, this, dataPointInfos);
    }

    public System.Threading.Tasks.Task UpdatePollingNowAsync()
    {
      return m_MessagesEndPointAccess.MessageEventListener.TryUpdateHighPriorityTriggersNowAsync();
    }

    /// <summary>
    /// Creates one EndPointAdapterData per wrapper, using the wrapper name as both address and
    /// name, and one DataPointInfo per supported data point, with the wrapper as the end point. For
    /// example, wrappers offering 3 and 2 data points give 5 infos.
    /// </summary>
    public IEnumerable<DataPointInfo> CreateSystemDataPointInfos()
    {
      var dataPointInfos = new List<DataPointInfo>();
      foreach (SystemEndPointAdapterWrapper wrapper in m_SystemEndPointAdapters)
      {
        var endPointAdapterData = new EndPointAdapterData
        {
          Address = wrapper.Name,
          Name = wrapper.Name
        };

        foreach (SystemDataPointData dataPointData in wrapper.SupportedDataPoints)
        {
          var dataPointInfo = new DataPointInfo(endPointAdapterData, dataPointData.ToDataPointData(), wrapper, true);
          dataPointInfos.Add(dataPointInfo);
        }
      }

      return dataPointInfos;
    }

    #region IOperatorDeviceAccess


    public ReadOnlyObservableCollection<IOperatorDevice> OperatorDevices => m_Users;

    /// <summary>
    /// The accessors discard the handlers, so subscribers are never called.
    /// </summary>
    public event EventHandler<PropertyChangedEventArgs> OperatorDeviceChanged
    {
      add { }
      remove { }
    }
    public IEnumerable<IOperatorDevice> GetGrantedUsers(string messageId)
    {
      // The container cannot resolve granted users for a message, so any call fails with
      // NotSupportedException.
      throw new NotSupportedException();
    }
    #endregion


  }

  /// <summary>
  /// Defines a system internal EndPointAccess object
  /// </summary>
  public sealed class SystemEndPointAdapterWrapper : ISystemEndPointAccess, IEndPointAccessAdapter, IEndPointAccess, IDataTableEndPointAccess, IManagedEndPointAccess, IDisposable
  {
    private readonly ISystemEndPointAccess m_SystemEndPointAccess;
    /// <summary>
    /// Decides whether Dispose also disposes the wrapped access.
    /// </summary>
    private readonly bool m_IsEndPointAccessOwner;

    public SystemEndPointAdapterWrapper(
      [NotNull] ISystemEndPointAccess endPointAccess,
      IDiagnosisAccess diagnosisAccess,
      bool isOwner = true)
    {
      m_SystemEndPointAccess = endPointAccess ?? throw new ArgumentNullException(nameof(endPointAccess));
      m_IsEndPointAccessOwner = isOwner;
      DiagnosisAccess = diagnosisAccess;
    }

    public void Dispose()
    {
      if (m_IsEndPointAccessOwner)
      {
        // Disposes the wrapped access only when this wrapper owns it and it implements
        // IDisposable; otherwise Dispose does nothing.
        if (m_SystemEndPointAccess is IDisposable)
        {
          (m_SystemEndPointAccess as IDisposable).Dispose();
        }
      }
    }

    #region ISystemEndPointAccess

    public string Name => m_SystemEndPointAccess.Name;
    public IEnumerable<SystemDataPointData> SupportedDataPoints => m_SystemEndPointAccess.SupportedDataPoints;

    #endregion

    public IDiagnosisAccess DiagnosisAccess { get; }
    #region IEndPointAccessAdapter, IEndPointAccess, IDataTableEndPointAccess

    /// <summary>
    /// Forwards to the wrapped access if it implements IEndPointAccess; otherwise returns a result
    /// that holds an error, without throwing.
    /// </summary>
    public EndPointReadValuesResult ReadValues(EndPointReadValuesRequest request)
    {
      var endPointAccess = m_SystemEndPointAccess as IEndPointAccess;
      if (endPointAccess != null)
      {
        return endPointAccess.ReadValues(request);
      }

      return new EndPointReadValuesResult
      {
        Result = EndPointOperationResultHelper.CreateErrorResult("Not a EndPointAccess object")
      };
    }

    /// <summary>
    /// Uses the same forwarding rule as ReadValues, but returns the error result directly.
    /// </summary>
    public EndPointOperationResult WriteValues(EndPointWriteValuesRequest request)
    {
      var endPointAccess = m_SystemEndPointAccess as IEndPointAccess;
      if (endPointAccess != null)
      {
        return endPointAccess.WriteValues(request);
      }

      return EndPointOperationResultHelper.CreateErrorResult("Not a EndPointAccess object");
    }

    /// <summary>
    /// There is nothing to configure, so the address and parameters are ignored.
    /// </summary>
    public void Initialize(string address, IEnumerable<OnlineNamedParameter> parameters)
    {
      // Not required
    }

    /// <summary>
    /// Data points are looked up by address, and SystemDataPointData.ToDataPointData sets that
    /// address to the data point name.
    /// </summary>
    public DataPointIdentificationType DataPointIdentificationType => DataPointIdentificationType.Address;

    public DataPointContextType DataPointContextType => DataPointContextType.Global;

    /// <summary>
    /// Usage is not tracked, so adding and releasing usage have no effect and IsUsedBy always
    /// returns false.
    /// </summary>
    public void AddUsage(object usageObject)
    {
    }

    public void ReleaseUsage(object usageObject)
    {
    }

    public bool IsUsedBy(object usageObject)
    {
      return false;
    }

    /// <summary>
    /// Reports a permanently established connection: ensuring a connection does nothing, Connect
    /// and Disconnect succeed without acting, and the state never changes.
    /// </summary>
    public void EnsureAdapterConnected(int timeoutInMilliseconds)
    {
    }

    public bool IsConnected()
    {
      return true;
    }

    /// <summary>
    /// A fixed value; the wrapper never waits on it.
    /// </summary>
    public int TimeoutInMilliseconds => 5000;

    bool IEndPointAccessAdapter.IsConnected => IsConnected();
    public EndPointConnectionState GetConnectionState()
    {
      return EndPointConnectionState.ConnectionEstablished;
    }

    public EndPointOperationResult Connect()
    {
      return EndPointOperationResultHelper.CreateSucceededResult();
    }

    public EndPointOperationResult Disconnect()
    {
      return EndPointOperationResultHelper.CreateSucceededResult();
    }


    #endregion

    #region IEndPointAccessAdapter

    /// <summary>
    /// The connection never changes, so handlers are discarded and never raised.
    /// </summary>
    event EventHandler IEndPointAccessAdapter.IsConnectedChanged
    {
      add { }
      remove { }
    }

    #endregion

    #region IDataTableEndPointAccess

    public EndPointReadDataTablesResult ReadDataTables(EndPointReadDataTablesRequest request)
    {
      // Casts with as and checks for null, so an inner access without data-table support gets an
      // error result instead of an exception.
      if (m_SystemEndPointAccess as IDataTableEndPointAccess is var dataTableAccess && dataTableAccess != null)
        return dataTableAccess.ReadDataTables(request);

      return new EndPointReadDataTablesResult
      {
        Result = EndPointOperationResultHelper.CreateErrorResult("m_SystemEndPointAccess not a system endpoint")
      };
    }

    #endregion
  }
}
