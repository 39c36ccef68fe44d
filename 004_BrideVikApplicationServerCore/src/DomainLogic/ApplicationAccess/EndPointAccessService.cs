/*
 * Builds and runs the server's data-point access layer. The constructor loads the endpoint
 * configuration from the config directory and upgrades it, saving it back if it changed. It then
 * creates one managed access per adapter, builds the simple-value and data-table caches over those
 * accesses plus system data-point infos, and wires the archive, email, recording, global-action
 * and recipe components around them. Client reads and writes go through the two caches. Settings
 * methods read and write the shared SettingsManager, push changes into the live csv, email and
 * endpoint contexts, and then save. A volatile disposed flag makes most calls return empty results
 * or throw once teardown has started.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;

using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.AppUpgraders;
using BrideVik.ApplicationServer.Standard.DataPoints;
using BrideVik.ApplicationServer.Standard.Diagnosis;
using BrideVik.ApplicationServer.Standard.GlobalActions;
using BrideVik.ApplicationServer.Standard.LocalDataPoints;
using BrideVik.ApplicationServer.Standard.MessageHandling;
using BrideVik.ApplicationServer.Standard.MessageHandling.EmailNotification;
using BrideVik.ApplicationServer.Standard.OperatorDevices;
using BrideVik.ApplicationServer.Standard.RecipeHandling;
using BrideVik.ApplicationServer.Standard.SystemEndPointAdapters;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.EndPointAdapter;
using BrideVik.Settings;
using BrideVik.Web.Interfaces;

using CsvCultureType = BrideVik.ApplicationServer.Standard.CsvFilesWriter.CsvCultureType;


namespace BrideVik.ApplicationServer.Core.DomainLogic.ApplicationAccess
{
	/// <summary>
	/// Owns every component created in the constructor and is their only entry point for client
	/// reads, writes, endpoint configuration and settings. It passes itself to the system adapter
	/// container as the recipe manager provider.
	/// </summary>
	public sealed class EndPointAccessService : IDisposable, IRecipeManagerProvider
	{
		#region Fields

		/// <summary>
		/// Keyed by the adapter name from the endpoint access data. It is filled once in the
		/// constructor and only read afterwards. Because Add throws on a duplicate adapter name,
		/// duplicates abort construction.
		/// </summary>
		private readonly Dictionary<string, ManagedEndPointAccess> m_ManagedEndPoints;
		private readonly SimpleValueDataPointCache m_SimpleValueDataPointCache;
		private readonly DataTableDataPointCache m_DataTableDataPointCache;
		private readonly EndPointAccessData m_EndPointAccessData;
		private readonly SettingsManager m_ApplicationSettingsManager;
		private readonly GlobalActionsManager m_GlobalActionsManager;
		private readonly SystemEndPointAdapterContainer m_SystemEndPointAdapterContainer;
		/// <summary>
		/// Observed through PropertyChanged from construction until disposal. Whether its value is
		/// OfflineServer decides the client data-table row limit.
		/// </summary>
		private readonly SettingValue m_GatewayOperationModeSetting;
		private readonly ApplicationServer.Standard.MessageHandling.CsvFilesArchiveContext m_CsvFilesContext;
		private readonly CsvFilesDataPointRecordingContext m_CsvFilesDataPointRecordingContext;
		private readonly SqliteArchiveContext m_SqliteArchiveContext;
		private readonly EmailDispatcherContext m_EmailDispatcherContext;
		private readonly IDiagnosisAccess m_DiagnosisAccess;
		/// <summary>
		/// Stored under dataDirectory/ServerLocalDataPoints and handed to every internal adapter
		/// the constructor creates. It is disposed asynchronously near the end of teardown.
		/// </summary>
		private readonly LocalDataPointPersistenceStorage m_ServerLocalDataPointStorage;
		/// <summary>
		/// Built from the presentation language texts in their given order. The first entry is the
		/// default language for csv messages and emails.
		/// </summary>
		private readonly LanguageInfo[] m_SupportedLanguageInfos;
		private readonly OperatorDeviceDiagnosisManager m_OperatorDeviceDiagnosisManager;
		private readonly RecipeManager m_RecipeManager;									 // is always created during initialization (see constructor)

		/// <summary>
		/// Volatile so that a dispose on one thread is seen by calls on others. It is the first
		/// thing DisposeAsync sets.
		/// </summary>
		private volatile bool m_IsDisposed;
		/// <summary>
		/// Volatile because the operation-mode handler can rewrite it on another thread while the
		/// caches are in use.
		/// </summary>
		private volatile int m_MaxClientDataTableRowCount;

		#endregion

		#region Constructors

		/// <summary>
		/// The order of steps matters. The csv, sqlite, email and push contexts must exist before
		/// the system adapter container that receives them. The access data must be loaded before
		/// the managed endpoints are built. The simple-value cache must exist before the container
		/// starts with its script context and before the global actions and recipe managers share
		/// its tag access. A null among the checked arguments throws ArgumentNullException, while
		/// messagesData, users and accessProtectedObjects are not checked.
		/// </summary>
		public EndPointAccessService(
			string configDirectory,
			string dataDirectory,
			BrideVik.EndPointAdapter.EndPointAdapterService endPointAdapterService,
			SettingsManager applicationSettingsManager,
			SettingValue gatewayOperationModeSetting,
			MessagesData messagesData,
			ReadOnlyObservableCollection<IOperatorDevice> users,
			[NotNull] ApplicationServer.Interfaces.PresentationData presentationData,
			[NotNull] ApplicationServer.Interfaces.GlobalScriptsData globalScriptsDataData,
			string gatewayName, string appName,
			[NotNull] ITextService textService,
			IEnumerable<AccessProtectedObjectData> accessProtectedObjects,
			[NotNull] IDiagnosisAccess diagnosisAccess)
		{
			if (configDirectory == null)
			{
				throw new ArgumentNullException(nameof(configDirectory));
			}
			if (dataDirectory == null)
			{
				throw new ArgumentNullException(nameof(dataDirectory));
			}
			if (endPointAdapterService == null)
			{
				throw new ArgumentNullException(nameof(endPointAdapterService));
			}
			if (applicationSettingsManager == null)
			{
				throw new ArgumentNullException(nameof(applicationSettingsManager));
			}
			if (gatewayOperationModeSetting == null)
			{
				throw new ArgumentNullException(nameof(gatewayOperationModeSetting));
			}
			if (presentationData == null)
			{
				throw new ArgumentNullException(nameof(presentationData));
			}
			if (globalScriptsDataData == null)
			{
				throw new ArgumentNullException(nameof(globalScriptsDataData));
			}
			if (textService == null)
			{
				throw new ArgumentNullException(nameof(textService));
			}
			if (diagnosisAccess == null)
			{
				throw new ArgumentNullException(nameof(diagnosisAccess));
			}

			m_ApplicationSettingsManager = applicationSettingsManager;
			m_GatewayOperationModeSetting = gatewayOperationModeSetting;
			// Subscribed before the first row-count read and before the data-table cache exists,
			// which is why the handler uses a null-conditional call on the cache.
			m_GatewayOperationModeSetting.PropertyChanged += m_GatewayOperationModeSetting_PropertyChanged;
			m_MaxClientDataTableRowCount = GetMaxClientDataTableRowCount();

			// Must run before GetMessageCsvCultureSettings, which reads this array to find its
			// default language.
			m_SupportedLanguageInfos = GetSupportedLanguages(presentationData);
			m_DiagnosisAccess = diagnosisAccess;
			m_OperatorDeviceDiagnosisManager = new OperatorDeviceDiagnosisManager(m_DiagnosisAccess);
			m_ServerLocalDataPointStorage = new LocalDataPointPersistenceStorage(new LocalDataPointContext(Path.Combine(dataDirectory, "ServerLocalDataPoints")));

			// GetMessageCsvCultureSettings already substitutes the first supported language for an
			// empty stored id, so the fallback below only matters if the id is still null.
			var messageCsvCultureSettings = GetMessageCsvCultureSettings();

			// it is guaranteed that m_SupportedLanguageInfos is not empty (see ApplicationModel constructor)
			var csvLanguageId = messageCsvCultureSettings.LanguageId ?? m_SupportedLanguageInfos.First().LanguageId;

			// messagesData may be null; in that case the csv context receives null archives.
			m_CsvFilesContext = CreateCsvFilesContext(
				dataDirectory, messagesData?.CsvFileArchives, 
				csvLanguageId, messageCsvCultureSettings.IsLocalCultureEnabled,
				presentationData, textService);

			// With a null SystemArchive, the helper builds a default monthly archive instead.
			m_SqliteArchiveContext = CreateSqLiteArchiveContext(dataDirectory, messagesData?.SystemArchive);

			var recordingCsvCultureSettings = GetRecordingCsvCultureSettings();
			m_CsvFilesDataPointRecordingContext = CreateCsvFilesDataPointRecordingContext(dataDirectory, recordingCsvCultureSettings.IsLocalCultureEnabled);
		
			var messageEmailsSettings = GetMessageEmailsSettings();
			// A missing stored email language falls back to the first supported language. For
			// example, no stored id with languages [de, en] gives "de".
			var emailLanguageId = messageEmailsSettings.MessageLanguageId ?? m_SupportedLanguageInfos.First().LanguageId;

			// The settings are converted once here; SetMessageEmailsSettings later replaces them
			// on this same context object.
			m_EmailDispatcherContext = new EmailDispatcherContext(
				EmailSettingsConversion.ToEmailSettings(messageEmailsSettings), emailLanguageId,
				gatewayName, appName,
				presentationData, textService, accessProtectedObjects);

			PushNotificationContext = new PushNotificationContext(accessProtectedObjects);

			// This Recordings folder context is shared by the access data upgrader and the global
			// actions manager.
			var persistenceContext = new RecordingPersistenceSupport(Path.Combine(dataDirectory, "Recordings"));
			// Receives this service as its recipe manager provider. Note that RecipeManager
			// returns null until the last statement of this constructor has run.
			m_SystemEndPointAdapterContainer = new SystemEndPointAdapterContainer(m_SqliteArchiveContext, m_CsvFilesContext,
				m_EmailDispatcherContext, PushNotificationContext, messagesData, this, m_DiagnosisAccess, users);

			// If the upgrader reports Upgraded, the changed data is written back to the config
			// directory straight away, so the next start loads the upgraded data.
			m_EndPointAccessData = PackageDataFilePersistence.GetEndPointAccessDataFromFile(configDirectory);

			if (EndPointAccessDataUpgrader.Upgrade(m_EndPointAccessData, persistenceContext) == EndPointAccessDataUpgradeResult.Upgraded)
			{
				PackageDataFilePersistence.SaveToDirectory(m_EndPointAccessData, configDirectory);
			}

			m_ManagedEndPoints = new Dictionary<string, ManagedEndPointAccess>();

			// create the managed endpoint access for each adapter
			if (m_EndPointAccessData.Adapters.AnyAllowNull())
			{
				EndPointSessionPersistencePath = Path.Combine(dataDirectory, EndPointSessionPersistenceFolderName);
				// Counts adapters in configuration order (0, 1, 2, ...), and each managed access
				// receives its own position.
				int instanceIndex = 0;
				foreach (var adapterData in m_EndPointAccessData.Adapters)
				{
					// create access instance of this adapter
					var internalAdapter = ManagedEndPointAccessBase.CreateAndInitializeInternalAdapterOrNull(adapterData, diagnosisAccess, m_ServerLocalDataPointStorage);
					var managedEndPoint = new ManagedEndPointAccess(adapterData, endPointAdapterService, EndPointSessionPersistencePath, instanceIndex, m_DiagnosisAccess, internalAdapter);
					// check if there are custom parameters
					GetCustomEndPointParameters(managedEndPoint.Name, out StringEndPointParameterWrapper address, out NamedParameterData[] parameters);
					// apply custom parameters (only if any available)
					managedEndPoint.UpdateCustomParameters(address, parameters);

					// Dictionary.Add throws ArgumentException if two adapters share a name.
					m_ManagedEndPoints.Add(adapterData.Name, managedEndPoint);

					++instanceIndex;
				}
			}

			// Keyed by UniqueDataPointName. The system infos are added to the same dictionary
			// below, so a name that collides with an endpoint data point throws ArgumentException.
			var dataPointInfos = CreateDataPointInfos(m_ManagedEndPoints.Values);

			// add data point infos from the system adapters (cental discrete endpoint)
			foreach(DataPointInfo info in m_SystemEndPointAdapterContainer.CreateSystemDataPointInfos())
			{
				dataPointInfos.Add(info.UniqueDataPointName, info);
			}

			// Both caches work over the same managed endpoints and the same info dictionary. The
			// data-table cache also gets the row limit computed from the operation mode.
			m_SimpleValueDataPointCache = new SimpleValueDataPointCache(m_ManagedEndPoints.Values,
				dataPointInfos, globalScriptsDataData.ScriptFunctions, m_DiagnosisAccess);
			m_DataTableDataPointCache = new DataTableDataPointCache(m_ManagedEndPoints.Values, m_MaxClientDataTableRowCount, dataPointInfos, m_DiagnosisAccess);

			// get the data point context to enable this service to read, write and observe the data point value of the user list (secondary)
			var specificSimpleValueTagServiceAccess = new SpecificSimpleValueTagServiceAccess(m_SimpleValueDataPointCache);

			// if the message data is available the provide new feature of messages, recipe etc.
			if (messagesData != null)
			{
				// Runs only when message data exists. It passes the simple-value cache's script
				// data point context together with the full info dictionary.
				m_SystemEndPointAdapterContainer.Start(m_SimpleValueDataPointCache.ScriptDataPointContext, messagesData, dataPointInfos);
			}

			// Loads its actions from the config directory and shares the tag access with the
			// recipe manager. Its DataPointValueRecorder feeds the recording queries and
			// data-table reads below.
			m_GlobalActionsManager = new GlobalActionsManager(
				PackageDataFilePersistence.GetGlobalActionsDataFromFile(configDirectory),
				specificSimpleValueTagServiceAccess,
				m_EndPointAccessData,
				persistenceContext,
				m_CsvFilesDataPointRecordingContext,
				diagnosisAccess);

			// Recipes live under dataDirectory/Recipes and are accessed through the same tag
			// access as the global actions.
			string recipesPath = Path.Combine(dataDirectory, "Recipes");
			var recipeContext = new RecipeManagerContext(specificSimpleValueTagServiceAccess, recipesPath, m_DiagnosisAccess);
			m_RecipeManager = new RecipeManager(
				PackageDataFilePersistence.GetRecipeTypesDataFromFile(configDirectory), recipeContext);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Delegates to the system adapter container created in the constructor.
		/// </summary>
		public ILogMessageEventNotifier LogMessageEventNotifier => m_SystemEndPointAdapterContainer.LogMessageEventNotifier;
		/// <summary>
		/// Set only when at least one adapter exists; otherwise it is null.
		/// </summary>
		public string EndPointSessionPersistencePath { get; }

		/// <summary>handles the push notification</summary>
		public PushNotificationContext PushNotificationContext { get; }

		/// <summary>
		/// Returns false if the simple-value cache is null.
		/// </summary>
		public bool HasControlInputRequiredDataPoints => m_SimpleValueDataPointCache?.HasControlInputRequiredDataPoints ?? false;

		internal OperatorDeviceDiagnosisManager OperatorDeviceDiagnosisManager => m_OperatorDeviceDiagnosisManager;

		#endregion

		#region Methods

		/// <summary>
		/// guaranty deconstruction (long lasting task in case of running scripts)
		/// </summary>
		public void Dispose()
		{
			// Returns as soon as DisposeAsync reaches its first incomplete await, so the caller
			// cannot wait for the full teardown.
			DisposeAsync();
		}

		/// <summary>
		/// Teardown order: the flag is set first so new reads return empty results or throw; then
		/// the system adapters stop; then the global actions manager is disposed and awaited before
		/// the caches and endpoints are disposed. After that come the endpoints, the diagnosis
		/// manager, local storage and finally the recipe manager.
		/// </summary>
		private async void DisposeAsync() // async because disposing the global actions manager needs async
		{
			m_IsDisposed = true;
			// Unsubscribing stops later mode changes from reaching the data-table cache while it
			// is being disposed.
			m_GatewayOperationModeSetting.PropertyChanged -= m_GatewayOperationModeSetting_PropertyChanged;

			// stops the system endpoint adapter
			m_SystemEndPointAdapterContainer?.Dispose();

			AppTracer.WriteLine("Disposing EndPointAccessService");

			m_GlobalActionsManager.Dispose();

			try
			{
				// Any exception from the wait is only traced, so the remaining components are
				// still disposed.
				await m_GlobalActionsManager.WaitUntilFinishedTask;
			}
			catch (Exception ex)
			{
				AppTracer.WriteLine(ex);
			}

			m_SimpleValueDataPointCache.Dispose();
			m_DataTableDataPointCache.Dispose();

			foreach (var access in m_ManagedEndPoints.Values)
			{
				access.Dispose();
			}

			m_OperatorDeviceDiagnosisManager.Dispose();

			await m_ServerLocalDataPointStorage.DisposeAsync();
			m_RecipeManager.Dispose();
		}

		/// <summary>
		/// Maps each recording to a DTO whose RecordingDataPointId is the recording's FullName. If
		/// there is no recorder, it returns an empty array rather than null.
		/// </summary>
		public ConfigurationRecordingDataPoint[] GetRecordingDataPoints()
		{
			return m_GlobalActionsManager.DataPointValueRecorder?.GetRecordingDataPoints().Select(a => new ConfigurationRecordingDataPoint()
					{ EndPointName = a.EndPointName, DataPointName = a.DataPointName, RecordingDataPointId = a.FullName }
				).ToArray()
				?? (new ConfigurationRecordingDataPoint[0]);
		}

		/// <summary>
		/// Returns null when there is no recorder. Each raw row value is parsed with the invariant
		/// culture, so "1.5" becomes 1.5 whatever the server culture is, and a value that is not a
		/// number makes double.Parse throw FormatException.
		/// </summary>
		public ConfigurationRecordingData GetRecordingDataPointValues(string recordingDataPointId)
		{
			if (m_GlobalActionsManager.DataPointValueRecorder == null)
			{
				return null;
			}

			m_GlobalActionsManager.DataPointValueRecorder.GetRawData(recordingDataPointId, out var startedOnUtc, out var rows);
			return new ConfigurationRecordingData()
			{
				StartedOnUtc = startedOnUtc,
				Values = rows.Select(a => new ConfigurationRecordingValue
				{
					TimeStampUtc = a.TimeStampUtc,
					Value = double.Parse(a.Value, CultureInfo.InvariantCulture)
				}).ToArray()
			};
		}

		/// <summary>
		/// is used for local connection test only, no polling!
		/// </summary>
		internal ExtendedResult TestConnection([NotNull] string endPointName)
		{
			// The disposed check comes before the argument check, so a disposed service throws
			// ObjectDisposedException even for a null name.
			if (m_IsDisposed) throw new ObjectDisposedException(nameof(EndPointAccessService) + " disposed");
			if (endPointName == null) throw new ArgumentNullException(nameof(endPointName));

			// An unknown name yields an error result rather than an exception.
			m_ManagedEndPoints.TryGetValue(endPointName, out var access);

			if (access == null) return new ExtendedResult("Endpoint not found");

			string address = access.GetAddress();
			var onlineNamedParameters = access.GetOnlineNamedParameters();

			// The test adapter is created per call from the access, and the address and online
			// parameters passed to it are read from the same access.
			var endPointSessionAdapter = access.CreatEndPointAccessAdapterForTest();

			if (endPointSessionAdapter == null) return new ExtendedResult("Adapter not found");

			try
			{
				// A null result falls through to the "Unknown error" result, and any exception
				// becomes a result carrying its message.
				var result = ConnectionUtilities.CheckConnection(endPointSessionAdapter, address, onlineNamedParameters);
				if (result != null)
				{
					return result;
				}
			}
			catch (Exception ex)
			{
				return new ExtendedResult(ex.Message);
			}

			return new ExtendedResult("Unknown error");
		}

		/// <summary>
		/// After disposal, or when there are no data points, it returns an empty array instead of
		/// throwing. Otherwise the cache reads the values, with the last argument passed as null.
		/// </summary>
		public StatusValue[] ReadSimpleValues(string[] dataPoints, bool isAutomaticPollingDisabled, DataPointAccessContext context)
		{
			if (m_IsDisposed)
			{
				return new StatusValue[0];
			}

			if (!dataPoints.AnyAllowNull())
			{
				return new StatusValue[0];
			}

			return m_SimpleValueDataPointCache.ReadValues(dataPoints, context, isAutomaticPollingDisabled, null);
		}

		/// <summary>
		/// Same guards as ReadSimpleValues. The current recorder, which may be null, is passed to
		/// the cache along with the polling flag.
		/// </summary>
		public DataTableValue[] ReadDataTableValues(DataTableDataPoint[] dataPoints, DataPointAccessContext context, bool isPeriodPollingDisabled)
		{
			if (m_IsDisposed)
			{
				return new DataTableValue[0];
			}

			if (!dataPoints.AnyAllowNull())
			{
				return new DataTableValue[0];
			}

			var valueRecorder = m_GlobalActionsManager.DataPointValueRecorder;
			return m_DataTableDataPointCache.GetDataTables(dataPoints, context, isPeriodPollingDisabled, valueRecorder);
		}

		/// <summary>
		/// Triggers a refresh on both caches; a null cache is skipped.
		/// </summary>
		public void RefreshDataPointValueCaches()
		{
			m_SimpleValueDataPointCache?.Refresh();
			m_DataTableDataPointCache?.Refresh();
		}

		/// <summary>
		/// After disposal it returns an Error result instead of throwing. All other checks,
		/// including mismatched array lengths, are left to the cache.
		/// </summary>
		public SetValuesResult WriteValues(string[] dataPoints, string[] newValues, DataPointAccessContext context)
		{
			if (m_IsDisposed)
			{
				return new SetValuesResult
				{
					ResultType = SetControlValuesResult.Error,
					ErrorMessage = "Object already disposed"
				};
			}

			return m_SimpleValueDataPointCache.WriteValues(dataPoints, newValues, context);
		}

		/// <summary>
		/// Checks, whether the data points defined by their unique name are writable, not writable or observable for the given user
		/// </summary>
		/// <param name="userRole">the user role in focus</param>
		/// <param name="dataPoints">those data points have to be checked</param>
		/// <param name="dataPointTypes">an array of ordered (by index) access types</param>
		/// <returns></returns>
		public bool IsDataPointAccessAllowed(string userRole, string[] dataPoints, IEnumerable<DataPointDataType>dataPointTypes)	// user role not in focus, all data points are defined by the user anyway
		{
			// Unlike the reads, a disposed service throws here. A null data point list or a null
			// type list means there is nothing to check, so it returns true.
			if (m_IsDisposed)
			{
				throw new ObjectDisposedException(nameof(EndPointAccessService) + " disposed");
			}

			if (dataPoints == null)
			{
				return true;
			}
			if(dataPointTypes == null)
			{
				return true;
			}

			return m_SimpleValueDataPointCache.IsDataPointAccessTypeAllowed(dataPoints, dataPointTypes);
		}

		/// <summary>
		/// check, if writing one or more data point requires a control input of the daily pin
		/// </summary>
		public bool IsControlPinRequired([NotNull] IEnumerable<string> dataPoints)
		{
			// The null check runs before the disposed check, so a null argument throws
			// ArgumentNullException even after disposal.
			if (dataPoints == null)
			{
				throw new ArgumentNullException(nameof(dataPoints));
			}
			if (m_IsDisposed)
			{
				throw new ObjectDisposedException(nameof(EndPointAccessService) + " disposed");
			}

			return m_SimpleValueDataPointCache.IsControlPinRequired(dataPoints);
		}

		// settings and  states

		public ConfigurationEndPoint[] GetConfigurationEndPoints()
		{
			// Only endpoints of type Adapter are listed. For each one, the address and parameters
			// are merged from the configured defaults and the stored overrides by
			// EndPointAccessUtilities, and each entry reports whether its adapter is installed.
			if (m_IsDisposed)
			{
				throw new ObjectDisposedException("EndPointAccessService disposed");
			}

			var endPointList = new List<ConfigurationEndPoint>();

			foreach (var endpoint in m_ManagedEndPoints.Values)
			{
				// only adapter endpoints are configurable (so, do nothing for other endpoint types)
				if (endpoint.EndPointAdapterData.EndPointType != EndPointType.Adapter)
				{
					continue;
				}

				var configEndPoint = new ConfigurationEndPoint();
				configEndPoint.Name = endpoint.Name;
				// check for custom endpoint parameters
				GetCustomEndPointParameters(endpoint.Name, out StringEndPointParameterWrapper address, out NamedParameterData[] parameters);
				configEndPoint.Address = EndPointAccessUtilities.GetAddress(endpoint.EndPointAdapterData.Address, address);
				configEndPoint.Parameters = EndPointAccessUtilities.GetNamedParameters(endpoint.EndPointAdapterData.Parameters, parameters).ToArray();
				configEndPoint.PackageDescription = endpoint.EndPointAdapterData.PackageDescription;
				configEndPoint.IsAdapterInstalled = endpoint.IsAdapterInstalled();

				endPointList.Add(configEndPoint);
			}

			return endPointList.ToArray();
		}

		/// <summary>
		/// A null list means all managed endpoints. Requested names are not checked against the
		/// managed endpoints. With statusPropertiesOnly the diagnosis query gets the one-element
		/// filter { 0 }; otherwise it gets null.
		/// </summary>
		public EndPointDiagnosisData[] GetEndPointDiagnosisDatas(string[] requestedEndPoints, bool statusPropertiesOnly)
		{
			if (requestedEndPoints == null)
			{
				requestedEndPoints = m_ManagedEndPoints.Keys.ToArray();
			}

			var endPointList = new List<EndPointDiagnosisData>();
			foreach (var endpoint in requestedEndPoints)
			{
				var endPointDiagnosisData = new EndPointDiagnosisData() { Name = endpoint };
				endPointList.Add(endPointDiagnosisData);

				if (statusPropertiesOnly)
				{
					endPointDiagnosisData.Properties = DiagnosisAccessHelper.GetDiagnosisProperties(m_DiagnosisAccess, DiagnosisObjectType.EndPoint, endpoint, new[] { 0 });
				}
				else
				{
					endPointDiagnosisData.Properties = DiagnosisAccessHelper.GetDiagnosisProperties(m_DiagnosisAccess, DiagnosisObjectType.EndPoint, endpoint, null);
				}
			}


			return endPointList.ToArray();
		}

		/// <summary>
		/// Values are stored in the group "EndPoint.&lt;name&gt;": the address under "Address" only
		/// when the wrapper IsSet, and each parameter under "Parameter.&lt;Name&gt;". For example,
		/// endpoint "Plc1" with parameter "Timeout" is stored as group "EndPoint.Plc1", setting
		/// "Parameter.Timeout". The settings are then saved and the live endpoint is updated from
		/// them.
		/// </summary>
		public void SetCustomEndPointParameters(string endPointName,
			[NotNull] StringEndPointParameterWrapper newAddress, NamedParameterData[] newParameters)
		{
			if (endPointName == null)
			{
				throw new ArgumentNullException(nameof(endPointName));
			}
			if (newAddress == null)
			{
				throw new ArgumentNullException(nameof(newAddress));
			}
			if (m_IsDisposed)
			{
				throw new ObjectDisposedException("EndPointAccessService disposed");
			}

			// get the adapter data to validate, that the endpoint and custom parameters are available
			var adapterData = m_EndPointAccessData.Adapters.FirstOrDefault(a => a.Name == endPointName);
			// For a name not in the access data nothing is written, but Save and
			// UpdateManagedEndPointAccess still run.
			if (adapterData != null)
			{
				string groupName = GetEndPointGroupName(endPointName);
				if (newAddress.IsSet)
				{
					SetSettingValue(groupName, "Address", newAddress.Value);
				}
				if (newParameters.AnyAllowNull())
				{
					foreach (var custom in newParameters)
					{
						string settingName = "Parameter." + custom.Name;
						SetSettingValue(groupName, settingName, custom.Value);
					}
				}
			}

			m_ApplicationSettingsManager.Save();

			// update the parameters of the HMI adapter
			UpdateManagedEndPointAccess(endPointName);
		}

		/// <summary>
		/// Removing the whole group drops the address and every parameter override at once. The
		/// live endpoint then receives an unset address wrapper and an empty parameter array from
		/// GetCustomEndPointParameters.
		/// </summary>
		public void ClearCustomEndPointParameters(string endPointName)
		{
			if (m_IsDisposed) throw new ObjectDisposedException("EndPointAccessService disposed");

			string groupName = GetEndPointGroupName(endPointName);

			// remove the address and all the custom parameters of the settings manager group stile
			m_ApplicationSettingsManager.RemoveSettingsGroup(groupName);

			m_ApplicationSettingsManager.Save();

			// update the parameters of the HMI adapter
			UpdateManagedEndPointAccess(endPointName);
		}

		// server persitence

		public bool ClearMessageArchivesDirectory()
		{
			// first, release all connections (otherwise, the folder could not be deleted)
			m_SqliteArchiveContext.ForceReleaseConnections();
			// Returns true if the directory does not exist, and false if any deletion fails.
			return ClearDirectory(m_SqliteArchiveContext.MessageArchivesDirectory);
		}

		/// <summary>
		/// get all files (and folders) in the csv-file directory and delete them all (if possible)
		/// </summary>
		public bool ClearCsvFilesDirectory()
		{
			// Unlike the message archive method, it releases no connections before deleting.
			return ClearDirectory(m_CsvFilesContext.CsvFilesDirectory);
		}

		// messages

		public MessageEmailsSettingsData GetMessageEmailsSettings()
		{
			// Recipients are stored as two parallel delimited lists that are split with the same
			// arguments Join uses in SetMessageEmailsSettings. CreateEmailRecipients pairs them by
			// index.
			string[] emailAddresses = DelimitStringsUtilities.Split(
				m_ApplicationSettingsManager.GetSettingValue<string>(ApplicationSettings.MessageEmails.EmailAddresses), ',', '|');

			string[] emailUserRoles = DelimitStringsUtilities.Split(
				m_ApplicationSettingsManager.GetSettingValue<string>(ApplicationSettings.MessageEmails.EmailUserRoles), ',', '|');

			return new MessageEmailsSettingsData()
			{
				SmtpHost = m_ApplicationSettingsManager.GetSettingValue<string>(ApplicationSettings.MessageEmails.SmtpHost),
				SmtpPort = m_ApplicationSettingsManager.GetSettingValue<int>(ApplicationSettings.MessageEmails.SmtpPort),
				SmtpIsSslEnabled = m_ApplicationSettingsManager.GetSettingValue<bool>(ApplicationSettings.MessageEmails.SmtpIsSslEnabled),
				SmtpUserName = m_ApplicationSettingsManager.GetSettingValue<string>(ApplicationSettings.MessageEmails.SmtpUserName),
				SmtpPassword = SystemUtilities.GetUnprotectedText(m_ApplicationSettingsManager.GetSettingValue<string>(ApplicationSettings.MessageEmails.SmtpPassword), true),
				SenderEmailAddress = m_ApplicationSettingsManager.GetSettingValue<string>(ApplicationSettings.MessageEmails.SenderEmailAddress),
				EmailSubject = m_ApplicationSettingsManager.GetSettingValue<string>(ApplicationSettings.MessageEmails.EmailSubject),
				MessageLanguageId = m_ApplicationSettingsManager.GetSettingValue<string>(ApplicationSettings.MessageEmails.MessageLanguageId),
				EmailRecipients = CreateEmailRecipients(emailAddresses, emailUserRoles)
			};
		}

		/// <summary>
		/// Writes every email setting, with the password passed through GetProtectedText, and
		/// updates the live dispatcher's settings and language before saving, so new emails use the
		/// new values.
		/// </summary>
		public void SetMessageEmailsSettings([NotNull] MessageEmailsSettingsData settings)
		{
			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			// Addresses and roles are written as separate lists in the same order, so index i in
			// both belongs to one recipient. For example, recipients (A, Operator) and (B, Admin)
			// become the lists A,B and Operator,Admin.
			string emailAddresses = DelimitStringsUtilities.Join(settings.EmailRecipients?.Select(a => a.EmailAddress).ToArray(), ',', '|');
			string emailUserRoles = DelimitStringsUtilities.Join(settings.EmailRecipients?.Select(a => a.UserRole).ToArray(), ',', '|');

			m_ApplicationSettingsManager.SetSettingValue<string>(ApplicationSettings.MessageEmails.SmtpHost, settings.SmtpHost);
			m_ApplicationSettingsManager.SetSettingValue<int>(ApplicationSettings.MessageEmails.SmtpPort, settings.SmtpPort);
			m_ApplicationSettingsManager.SetSettingValue<bool>(ApplicationSettings.MessageEmails.SmtpIsSslEnabled, settings.SmtpIsSslEnabled);
			m_ApplicationSettingsManager.SetSettingValue<string>(ApplicationSettings.MessageEmails.SmtpUserName, settings.SmtpUserName);
			m_ApplicationSettingsManager.SetSettingValue<string>(ApplicationSettings.MessageEmails.SmtpPassword, SystemUtilities.GetProtectedText(settings.SmtpPassword));
			m_ApplicationSettingsManager.SetSettingValue<string>(ApplicationSettings.MessageEmails.SenderEmailAddress, settings.SenderEmailAddress);
			m_ApplicationSettingsManager.SetSettingValue<string>(ApplicationSettings.MessageEmails.EmailSubject, settings.EmailSubject);
			m_ApplicationSettingsManager.SetSettingValue<string>(ApplicationSettings.MessageEmails.MessageLanguageId, settings.MessageLanguageId);
			m_ApplicationSettingsManager.SetSettingValue<string>(ApplicationSettings.MessageEmails.EmailAddresses, emailAddresses);
			m_ApplicationSettingsManager.SetSettingValue<string>(ApplicationSettings.MessageEmails.EmailUserRoles, emailUserRoles);

			m_EmailDispatcherContext.EmailsSettings = EmailSettingsConversion.ToEmailSettings(settings);
			m_EmailDispatcherContext.SetLanguageId(settings.MessageLanguageId);

			m_ApplicationSettingsManager.Save();
		}

		/// <summary>
		/// Uses the settings passed in rather than the stored ones, so values can be tried before
		/// they are saved.
		/// </summary>
		public string TestSendMessageEmail(MessageEmailsSettingsData settings, string emailAddress)
		{
			return m_EmailDispatcherContext.SendTestEmail(EmailSettingsConversion.ToEmailSettings(settings), emailAddress);
		}

		/// <summary>
		/// An empty or missing stored id becomes the first supported language. For example, an
		/// empty id with languages [en, de] gives "en"; the id stays null only if there are no
		/// languages.
		/// </summary>
		public MessageCsvCultureSettingsData GetMessageCsvCultureSettings()
		{
			var settings = new MessageCsvCultureSettingsData()
			{
				LanguageId = m_ApplicationSettingsManager.GetSettingValue<string>(ApplicationSettings.MessageCsvCulture.LanguageId),
				IsLocalCultureEnabled = m_ApplicationSettingsManager.GetSettingValue<bool>(ApplicationSettings.MessageCsvCulture.IsLocalCultureEnabled),
			};

			// take first supported language as default, if no language is persisted
			if (string.IsNullOrEmpty(settings.LanguageId))
			{
				settings.LanguageId = m_SupportedLanguageInfos.FirstOrDefault()?.LanguageId;
			}

			return settings;
		}

		/// <summary>
		/// The values are stored, applied to the live csv archive context, and then saved.
		/// </summary>
		public void SetMessageCsvCultureSettings([NotNull] MessageCsvCultureSettingsData settings)
		{
			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			m_ApplicationSettingsManager.SetSettingValue<string>(ApplicationSettings.MessageCsvCulture.LanguageId, settings.LanguageId);
			m_ApplicationSettingsManager.SetSettingValue<bool>(ApplicationSettings.MessageCsvCulture.IsLocalCultureEnabled, settings.IsLocalCultureEnabled);

			UpdateMessageCsvWriterSettings(settings.LanguageId, settings.IsLocalCultureEnabled);

			m_ApplicationSettingsManager.Save();
		}

		// recordings

		public RecordingCsvCultureSettingsData GetRecordingCsvCultureSettings()
		{
			var settings = new RecordingCsvCultureSettingsData()
			{
				IsLocalCultureEnabled = m_ApplicationSettingsManager.GetSettingValue<bool>(ApplicationSettings.RecordingCsvCulture.IsLocalCultureEnabled)
			};

			return settings;
		}

		/// <summary>
		/// The flag is stored, applied to the live recording context, and then saved.
		/// </summary>
		public void SetRecordingCsvCultureSettings([NotNull] RecordingCsvCultureSettingsData settings)
		{
			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			m_ApplicationSettingsManager.SetSettingValue<bool>(ApplicationSettings.RecordingCsvCulture.IsLocalCultureEnabled, settings.IsLocalCultureEnabled);

			UpdateRecordingCsvWriterSettings(settings.IsLocalCultureEnabled);

			m_ApplicationSettingsManager.Save();
		}

		// private methods

		public const string EndPointSessionPersistenceFolderName = "EndPointSessionPersistence";

		/// <summary>
		/// Returns only overrides that exist in the settings. The address stays unset unless the
		/// group holds "Address", and parameters are looked up only for names the adapter declares.
		/// For example, if the adapter declares A and B and the settings hold Parameter.B and
		/// Parameter.C, the result is [B]. An unknown endpoint gives an unset address and an empty
		/// array.
		/// </summary>
		private void GetCustomEndPointParameters(string endPointName, out StringEndPointParameterWrapper address, out NamedParameterData[] parameters)
		{
			if (endPointName == null)
			{
				throw new ArgumentNullException(nameof(endPointName));
			}

			address = new StringEndPointParameterWrapper();
			List<NamedParameterData> parameterList = new List<NamedParameterData>();

			// get the adapter data to get the default parameters
			var adapterData = m_EndPointAccessData.Adapters.FirstOrDefault(a => a.Name == endPointName);
			if (adapterData != null)
			{
				string groupName = GetEndPointGroupName(endPointName);
				if (m_ApplicationSettingsManager.HasSettingValue(groupName, "Address"))
				{
					address = new StringEndPointParameterWrapper(GetSettingValueAsString(groupName, "Address"));
				}

				if (adapterData.Parameters.AnyAllowNull())
				{

					foreach (var defaultParameter in adapterData.Parameters)
					{
						string settingName = "Parameter." + defaultParameter.Name;
						if (m_ApplicationSettingsManager.HasSettingValue(groupName, settingName))
						{
							string newValue = GetSettingValueAsString(groupName, settingName);
							parameterList.Add(new NamedParameterData() { Name = defaultParameter.Name, Value = newValue });
						}
					}
				}
			}

			parameters = parameterList.ToArray();
		}

		/// <summary>
		/// Update persisted language id and culture setting of the csv writer context.
		/// Changing the language after every language change triggers a new file!
		/// </summary>
		private void UpdateMessageCsvWriterSettings(string languageId, bool isLocalCultureEnabled)
		{
			m_CsvFilesContext.SetLanguageId(languageId);
			m_CsvFilesContext.SetCultureType(isLocalCultureEnabled ? CsvCultureType.Local : CsvCultureType.Invariant);
		}

		private void UpdateRecordingCsvWriterSettings(bool isLocalCultureEnabled)
		{
			m_CsvFilesDataPointRecordingContext.SetCultureType(isLocalCultureEnabled ? CsvCultureType.Local : CsvCultureType.Invariant);
		}

		/// <summary>
		/// For example, "Plc1" becomes "EndPoint.Plc1". The set, get and clear methods all use this
		/// same group name.
		/// </summary>
		private static string GetEndPointGroupName(string endPointName)
		{
			return "EndPoint." + endPointName;
		}

		/// <summary>
		/// Builds a string description on the fly because group and setting names depend on the
		/// endpoint and are not predefined settings.
		/// </summary>
		private string GetSettingValueAsString(string groupName, string settingName)
		{
			var settingDescr = new SettingDescription<string>(groupName, settingName, null);
			return m_ApplicationSettingsManager.GetSettingValue(settingDescr);
		}

		private void SetSettingValue(string groupName, string settingName, string newValue)
		{
			var settingDescr = new SettingDescription<string>(groupName, settingName, null);
			m_ApplicationSettingsManager.SetSettingValue(settingDescr, newValue);
		}

		/// <summary>
		/// Only endpoints present in the dictionary are updated. Settings are re-read rather than
		/// taken from the caller, so the live endpoint matches what was saved.
		/// </summary>
		private void UpdateManagedEndPointAccess(string endPointName)
		{
			// check, if the adapter has been startet already (disabled endpoint leads to access == null)
			m_ManagedEndPoints.TryGetValue(endPointName, out ManagedEndPointAccess access);
			if (access != null)
			{
				GetCustomEndPointParameters(endPointName, out StringEndPointParameterWrapper address, out NamedParameterData[] parameters);

				// apply custom parameters (only if any available)
				access.UpdateCustomParameters(address, parameters);
			}
		}

		/// <summary>
		/// Passes true to the row-count helper only when the mode is OfflineServer.
		/// </summary>
		private int GetMaxClientDataTableRowCount()
		{
			return DataTableDataPointUtilities.GetClientMaxRowCount(m_GatewayOperationModeSetting.GetValue<GatewayOperationMode>() == GatewayOperationMode.OfflineServer);
		}

		/// <summary>
		/// Recomputes the limit on any property change of the setting, without checking the
		/// property name. The null-conditional call covers changes that arrive before the cache is
		/// created.
		/// </summary>
		private void m_GatewayOperationModeSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			m_MaxClientDataTableRowCount = GetMaxClientDataTableRowCount();
			m_DataTableDataPointCache?.UpdateMaxDataTableRowCount(m_MaxClientDataTableRowCount);
		}

		/// <summary>
		/// Flattens the data points of all endpoints into one dictionary keyed by unique name. Add
		/// throws ArgumentException on a duplicate name.
		/// </summary>
		private static Dictionary<string, DataPointInfo> CreateDataPointInfos(IEnumerable<ManagedEndPointAccess> endPoints)
		{
			var dataPointInfos = new Dictionary<string, DataPointInfo>();

			endPoints.ToList().ForEach(endpoint =>
			  {
				  endpoint.EndPointAdapterData.DataPoints.ToList().ForEach(dataPoint =>
				  {
					  var info = new DataPointInfo(endpoint.EndPointAdapterData, dataPoint, endpoint, false);
					  dataPointInfos.Add(info.UniqueDataPointName, info);
				  });
			  });

			return dataPointInfos;
		}

		/// <summary>
		/// Both branches use the MessageArchives folder. The default archive writes monthly files
		/// and deletes them after 12 idle months.
		/// </summary>
		private static SqliteArchiveContext CreateSqLiteArchiveContext(string appDataDirectory, MessageArchive messageArchive)
		{
			// Path.Combine over a one-element array returns that single path unchanged.
			string messageArchivesDirectory = Path.Combine(new[] { Path.Combine(appDataDirectory, "MessageArchives") });
			if (messageArchive != null)
			{
				return new SqliteArchiveContext(messageArchivesDirectory, 5000, messageArchive);
			}

			// a default archive if no archive data is available
			var defaultArchive = new MessageArchive()
			{
				FileInterval = MessageArchiveFileInterval.Monthly,
				IsDeleteFileAfterIdleInMonthsEnabled = true,
				DeleteFileAfterIdleInMonths = 12
			};

			return new SqliteArchiveContext(messageArchivesDirectory, 5000, defaultArchive);
		}

		private static ApplicationServer.Standard.MessageHandling.CsvFilesArchiveContext CreateCsvFilesContext(
			string appDataDirectory, IEnumerable<MessageArchive> archives, string languageId, bool isLocalCultureEnabled,
			ApplicationServer.Interfaces.PresentationData presentationData, ITextService textService)
		{
			string csvFilesDirectory = Path.Combine(new[] { Path.Combine(appDataDirectory, "CsvFiles") });

			return new ApplicationServer.Standard.MessageHandling.CsvFilesArchiveContext(csvFilesDirectory, archives, languageId,
				presentationData, isLocalCultureEnabled ? CsvCultureType.Local : CsvCultureType.Invariant, textService);
		}

		private static CsvFilesDataPointRecordingContext CreateCsvFilesDataPointRecordingContext(string appDataDirectory, bool isLocalCultureEnabled)
		{
			// NOTE
			// CsvFilesDataPointRecordingContext has hard coded archive file names for data point recordings!
			// (FileName.[UniqueDataPointName].Incoming|Current|Outgoing.xxx) 
			//

			string csvRecordingsDirectory = Path.Combine(new[] { Path.Combine(appDataDirectory, "CsvRecordings") });
			// The culture is set right after creation so the first recording file uses the stored
			// choice.
			var context = new CsvFilesDataPointRecordingContext(csvRecordingsDirectory);
			context.SetCultureType(isLocalCultureEnabled ? CsvCultureType.Local : CsvCultureType.Invariant);

			return context;
		}

		/// <summary>
		/// Deletes the top-level files first, then each subdirectory recursively, and keeps the
		/// directory itself. It stops at the first failure, traces it and returns false, so some
		/// items may remain.
		/// </summary>
		private static bool ClearDirectory(string path)
		{
			if (!Directory.Exists(path))
			{
				return true;
			}

			DirectoryInfo directory = new DirectoryInfo(path);

			try
			{
				foreach (var file in directory.GetFiles())
				{
					file.Delete();
				}

				foreach (var subDirectory in directory.GetDirectories())
				{
					subDirectory.Delete(true);
				}
			}
			catch (Exception ex)
			{
				AppTracer.WriteLine(ex);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Produces one entry per language text in source order; the first entry serves as the
		/// default language elsewhere in this class.
		/// </summary>
		private static LanguageInfo[] GetSupportedLanguages(ApplicationServer.Interfaces.PresentationData presentationData)
		{
			return presentationData.LanguageTexts.Select(a => new LanguageInfo
			{
				LanguageId = a.LanguageId,
				LanguageName = a.LanguageName
			}).ToArray();
		}

		/// <summary>
		/// Returns null when either list is missing or their lengths differ; for example, two
		/// addresses and one role give null. Otherwise it pairs the entries by index.
		/// </summary>
		private static MessageEmailRecipientData[] CreateEmailRecipients(string[] emailAddresses, string[] emailUserRoles)
		{
			if (emailAddresses == null || emailUserRoles == null || emailAddresses.Length != emailUserRoles.Length)
			{
				return null;
			}

			var receipients = new List<MessageEmailRecipientData>();
			for (int i = 0; i < emailAddresses.Length; i++)
			{
				receipients.Add(new MessageEmailRecipientData() { EmailAddress = emailAddresses[i], UserRole = emailUserRoles[i] } );
			}

			return receipients.ToArray();
		}

		#endregion

		#region Properties

		/// <summary>Share of the RecipeManager. May not be null.</summary>
		public IRecipeManager RecipeManager => m_RecipeManager;

		#endregion
	}
}
