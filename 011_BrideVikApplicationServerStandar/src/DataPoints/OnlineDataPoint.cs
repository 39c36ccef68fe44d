/*
 * Online data points keep the latest value, access state and error message for one endpoint data
 * point, and every read and write locks on the instance. Endpoint read results come in through
 * SetGenericDataPointValue. Subclasses translate each result and store it through the
 * SetDataPointValue overloads. Callers read through GetDataPointValue, which also stamps the last
 * access time, while GetDataPointValueInternal leaves that time alone. Data table points merge
 * reset, append and no-change results into a full table plus the rows of the latest change. Script
 * points store nothing from endpoints and recompute their value from their input points on every
 * read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.ScriptDataPoints;
using BrideVik.EndPointAccessAdapter.Interfaces;


namespace BrideVik.ApplicationServer.Standard.DataPoints {
	/// <summary>
	/// Snapshot of a data table point: the full table, the rows of the last change only, the kind
	/// of that change and the modification ids before and after it. The tables must not be null,
	/// but either id may be null.
	/// </summary>
	public class DataTableOnlineDataPointValue {
		public IEnumerable<string[]> FullDataTable { get; private set; }

		public IEnumerable<string[]> ModificationDataTable { get; private set; }

		public DataTableModificationType LastModificationType { get; private set; }

		public string LastModificationId { get; private set; }

		public string CurrentModificationId { get; private set; }

		public DataTableOnlineDataPointValue(IEnumerable<string[]> fullDataTable, IEnumerable<string[]> modificationDataTable, DataTableModificationType lastModificationType, string currentModificationId, string lastModificationId) {
			if (fullDataTable == null) {
				throw new ArgumentNullException(nameof(fullDataTable));
			}

			if (modificationDataTable == null) {
				throw new ArgumentNullException(nameof(modificationDataTable));
			}

			FullDataTable = fullDataTable;
			ModificationDataTable = modificationDataTable;
			LastModificationType = lastModificationType;
			CurrentModificationId = currentModificationId;
			LastModificationId = lastModificationId;
		}
	}

	[DebuggerDisplay("{ToString()}")]
	public sealed class DataTableValueOnlineDataPoint : OnlineDataPoint<DataTableOnlineDataPointValue> {
		/// <summary>
		/// Number of trailing rows that GetDataTable keeps from each incoming table. The full table
		/// grown by appends is not trimmed by it.
		/// </summary>
		private readonly int m_MaxDataTableRowCount;

		public string ProvidedLastModificationId { get; }
		public IEnumerable<DataPointParameter> RequestParameters { get; }
		public override bool HasRequestParameters => RequestParameters.AnyAllowNull();

		public DataTableValueOnlineDataPoint(DataPointInfo dataPointInfo,
			DataPointAccessContext context,
			int maxDataTableRowCount,
			string providedLastModificationId = null,
			IEnumerable<DataPointParameter> parameters = null) :
			base(dataPointInfo, context) {
			m_MaxDataTableRowCount = maxDataTableRowCount;
			ProvidedLastModificationId = providedLastModificationId;
			RequestParameters = parameters;
		}

		public EndPointDataTableDataPoint CreateEndPointDataTableDataPoint() {
			// A caller-supplied id wins. Otherwise the stored value's LastModificationId is used,
			// which is null until a value has been stored.
			var lastModificationId = ProvidedLastModificationId
									 // use the current value as new last modification id
									 ?? GetDataPointValueInternal()?.Value?.LastModificationId;

			return DataPointInfo.CreateEndPointDataTableDataPoint(lastModificationId, RequestParameters);
		}

		public DataTableValue GetDataTableValue() {
			var valueAccess = GetDataPointValue();

			// Only the rows of the last change are reported, not the full table. With no stored
			// value, the table and id are null and the type falls back to Reset.
			return new DataTableValue() {
				AccessState = valueAccess.AccessState,
				DataTable = valueAccess.Value?.ModificationDataTable,
				ModificationId = valueAccess.Value?.CurrentModificationId,
				ModificationType = valueAccess.Value?.LastModificationType ?? DataTableModificationType.Reset
			};
		}

		/// <summary>
		/// The value must be an EndPointDataTableValueResult or the cast throws. A non-valid result
		/// keeps its own error text, or the bulk read's text when its own is empty and the bulk
		/// read failed; valid results carry no message.
		/// </summary>
		public override void SetGenericDataPointValue(object value, EndPointOperationResult bulkReadResult) {
			var newValue = (EndPointDataTableValueResult)value;
			string errorMessage = null;

			if (newValue.AccessState != DataPointAccessState.Valid) {
				errorMessage = newValue.ErrorMessage;

				if (string.IsNullOrEmpty(errorMessage) && !bulkReadResult.IsSucceeded) {
					errorMessage = bulkReadResult.ErrorMessage;
				}
			}

			ApplyValue(newValue, errorMessage);
		}

		public override string ToString() {
			return "DataTableValueOnlineDataPoint: " + UniqueDataPointName;
		}

		/// <summary>
		/// Valid results build the next value according to the modification type. A null result
		/// clears the value and marks the channel missing. Any other state keeps the stored value
		/// and only maps the state and message.
		/// </summary>
		private void ApplyValue(EndPointDataTableValueResult newValue, string errorMessage) {
			if (newValue != null && newValue.AccessState == EndPointAccessAdapter.Interfaces.DataPointAccessState.Valid) {
				//sucessfully get something

				//get the current DataPointReadValue for changing it step
				var currentDataPointReadValue = GetDataPointValueInternal().Value;

				//next value
				DataTableOnlineDataPointValue nextValue;


				if (newValue.ModificationType == EndPointDataTableModificationType.NoModifications) {
					//if reset, then do not take newValue.DataTable as new data table value but create empty one, because we send only override  - no more information for fullnew table
					if (!string.IsNullOrEmpty(ProvidedLastModificationId)) {
						// With a provided id the point restarts empty as a Reset whose current and
						// last ids both equal that id.
						nextValue = new DataTableOnlineDataPointValue(
							Array.Empty<string[]>(),
							Array.Empty<string[]>(),
							DataTableModificationType.Reset, ProvidedLastModificationId, ProvidedLastModificationId);
					}
					else {
						//keep current value and do not raise event
						nextValue = currentDataPointReadValue;

					}
				}
				else if (newValue.ModificationType == EndPointDataTableModificationType.Reset) {
					// The incoming rows are already trimmed to the last m_MaxDataTableRowCount
					// here, so the comparison below is against the trimmed table.
					var newDataTable = GetDataTable(newValue.DataTable);

					//if override then prepare this as new modification dataTable
					//also override full data table
					if (AreDataTablesEqual(currentDataPointReadValue?.FullDataTable, newDataTable)) {
						//keep current value and do not raise event
						nextValue = currentDataPointReadValue;
					}
					else { //override the value
						// Without an endpoint id, the current UTC time in invariant-culture format
						// becomes the id. The last id is null because a reset has no predecessor.
						var modificationId = newValue.ModificationId ?? DateTime.UtcNow.ToString(System.Globalization.CultureInfo.InvariantCulture);

						nextValue = new DataTableOnlineDataPointValue(
							newDataTable, newDataTable,
							DataTableModificationType.Reset, modificationId, null);
					}


				}
				else if (newValue.ModificationType == EndPointDataTableModificationType.NewRowsAppended) {
					// With a provided id the appended rows become the whole table; the provided id
					// stays the last id, so its client gets them as an addendum.
					if (!string.IsNullOrEmpty(ProvidedLastModificationId)) {
						// Materialised once so the full and modification tables share the same
						// array instead of re-running the lazy Skip.
						var appendedRows = GetDataTable(newValue.DataTable).ToArray();
						nextValue = new DataTableOnlineDataPointValue(
							appendedRows, appendedRows,
							GetDataTableModificationType(newValue.ModificationType), newValue.ModificationId, ProvidedLastModificationId);
					}
					else {
						// The next step needs a stored value: with none yet,
						// currentDataPointReadValue is null and the append throws. Example: 3
						// stored rows plus 2 appended gives a full table of 5 and a modification
						// table of 2. The last id becomes the previous current id.
						var newDataTable = GetDataTable(newValue.DataTable);

						//if append then add to old data table this new one, like add rows to old dataTable
						var fullDataTable = currentDataPointReadValue.FullDataTable.ToList();
						fullDataTable.AddRange(newDataTable);

						nextValue = new DataTableOnlineDataPointValue(
							fullDataTable, newDataTable,
							GetDataTableModificationType(newValue.ModificationType), newValue.ModificationId, currentDataPointReadValue.CurrentModificationId);
					}
				}
				else {
					// Any modification type other than NoModifications, Reset or NewRowsAppended is rejected.
					throw new NotSupportedException();
				}

				// A stored-unchanged value is written back too, so the state becomes Succeeded and
				// any earlier error message is cleared.
				SetDataPointValue(AccessState.Succeeded, nextValue, errorMessage);
			}
			else if (newValue == null) {
				SetDataPointValue(AccessState.OnlineDataPointChannelDoesNotExist, null);
			}
			else {
				// Uses the mapping overload, so only DataPointNotFound and Error reach here
				// without throwing; the stored table is kept.
				SetDataPointValue(newValue.AccessState, errorMessage);
			}
		}

		/// <summary>
		/// Returns the last m_MaxDataTableRowCount rows, for example 10 rows with a maximum of 4
		/// skips 6. With 3 rows, Math.Max(0, -1) skips none. Null input gives an empty array, and
		/// the result is a lazy Skip over a materialised array.
		/// </summary>
		private IEnumerable<string[]> GetDataTable(EndPointDataTable endPointDataTable) {
			if (endPointDataTable == null || endPointDataTable.Rows == null) {
				return new List<string[]>().ToArray();
			}

			var rows = endPointDataTable.Rows.Select(a => a.Items);
			//cache count results
			var rowArray = rows as string[][] ?? rows.ToArray();

			return rowArray.Skip( Math.Max( 0, rowArray.Count()- m_MaxDataTableRowCount));
		}

		/// <summary>
		/// Converts by numeric value, so it holds only while both enums give the same numbers to
		/// the same members.
		/// </summary>
		private static DataTableModificationType GetDataTableModificationType(EndPointDataTableModificationType type) => (DataTableModificationType)type;

		/// <summary>
		/// Null equals only null. Arrays are used directly, other sequences are materialised once,
		/// and then lengths and rows are compared in order.
		/// </summary>
		private static bool AreDataTablesEqual(IEnumerable<string[]> dataTable1, IEnumerable<string[]> dataTable2) {
			if (dataTable1 == null && dataTable2 == null) return true;
			if (dataTable1 == null) return false;
			if (dataTable2 == null) return false;

			var dt1 = dataTable1 as string[][];
			if (dt1 == null) dt1 = dataTable1.ToArray();

			var dt2 = dataTable2 as string[][];
			if (dt2 == null) dt2 = dataTable2.ToArray();

			if (dt1.Length != dt2.Length) {
				return false;
			}

			for (var i = 0; i < dt1.Length; i++) {
				var row1 = dt1[i];
				var row2 = dt2[i];

				if (!AreRowsEqual(row1, row2)) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Cells use string ==, an ordinal value comparison, so a null cell equals only another
		/// null cell.
		/// </summary>
		private static bool AreRowsEqual(string[] row1, string[] row2) {
			if (row1 == null && row2 == null) return true;
			if (row1 == null) return false;
			if (row2 == null) return false;

			//rows of different length are not equal
			if (row1.Length != row2.Length) return false;

			var n = row1.Length;

			for (var i = 0; i < n; i++) {
				var a = row1[i];
				var b = row2[i];

				if (a != b) {
					return false;
				}
			}

			return true;
		}
	}

	/// <summary>
	/// Base for all online data points. Value, state and message are written together under lock
	/// (this), so a reader holding the same lock sees a consistent triple.
	/// </summary>
	public abstract class OnlineDataPoint<TValue> : IOnlineDataPoint where TValue : class {
		private volatile TValue m_CurrentValue;
		private volatile AccessState m_AccessState;
		private volatile string m_ErrorMessage;
		/// <summary>
		/// Incremented by StartReading and decremented by EndReading, with IsReading true while it
		/// is positive. Calls must be paired, because nothing stops it from going below zero.
		/// </summary>
		private int m_IsReadingCount;
		private DateTime m_LastAccessedOn;


		public abstract bool HasRequestParameters { get; }


		public abstract void SetGenericDataPointValue(object value, EndPointOperationResult bulkReadResult);


		/// <summary>
		/// Immutable pairing of a value with its access state, handed to readers as one snapshot.
		/// </summary>
		public sealed class DataPointValue {
			public TValue Value { get; }
			public AccessState AccessState { get; }

			public DataPointValue(TValue value, AccessState accessState) {
				Value = value;
				AccessState = accessState;
			}
		}


		public string DataPointName { get; }
		public DataPointEndPointContext Context { get; }
		public IManagedEndPointAccess ManagedEndPointAccess => DataPointInfo.ManagedEndPointAccess;
		public string UniqueDataPointName { get; }
		public string DataPointId { get; }
		public DataPointInfo DataPointInfo { get; }

		public bool IsReading {
			get {
				lock (this) {
					return m_IsReadingCount > 0;
				}
			}
		}

		public void StartReading() {
			lock (this) {
				m_IsReadingCount++;
			}
		}

		public void EndReading() {
			lock (this) {
				m_IsReadingCount--;
			}
		}

		/// <summary>
		/// A new point starts with a null value and the OnlineDataPointChannelDoesNotExist state
		/// until a result is stored.
		/// </summary>
		public OnlineDataPoint(DataPointInfo dataPointInfo, DataPointAccessContext context) {
			if (dataPointInfo == null) {
				throw new ArgumentNullException(nameof(dataPointInfo));
			}

			if (context == null) {
				throw new ArgumentNullException(nameof(context));
			}


			DataPointInfo = dataPointInfo;

			// remove operator context from endpoint context
			Context = new DataPointEndPointContext(context, dataPointInfo.ManagedEndPointAccess.DataPointContextType);

			DataPointName = dataPointInfo.DataPointName;
			// For example, adapter "A1" and point "Temp" give "A1.Temp".
			UniqueDataPointName = dataPointInfo.EndPointAdapterData.Name + "." + DataPointName;
			// Access times use local time from DateTime.Now, both here and in the setters below.
			m_LastAccessedOn = DateTime.Now;
			DataPointId = GetOnlineDataPointId(DataPointInfo, context); ;

			m_AccessState = AccessState.OnlineDataPointChannelDoesNotExist;
		}


		public string ContextId => Context.ContextId;

		/// <summary>
		/// Overridable read hook: the script subclass recomputes its value here before returning.
		/// </summary>
		protected internal virtual DataPointValue GetDataPointValueOverride() {
			return new DataPointValue(GetCurrentValue(), GetAccessState());
		}


		/// <summary>
		/// Counts as an access for LastAccessedOn, unlike GetDataPointValueInternal, which the data
		/// table logic uses for its own bookkeeping.
		/// </summary>
		public DataPointValue GetDataPointValue() {
			lock (this) {
				m_LastAccessedOn = DateTime.Now;
				return GetDataPointValueOverride();
			}
		}

		public DataPointValue GetDataPointValueInternal() {
			lock (this) {
				return GetDataPointValueOverride();
			}
		}

		/// <summary>
		/// Device states are mapped through SetAccessState, which maps valid, not found and error;
		/// other states throw.
		/// </summary>
		public void SetDataPointValue(DataPointAccessState accessState, TValue newValue, string errorMessage) {
			lock (this) {
				m_CurrentValue = newValue;
				SetAccessState(accessState);
				m_ErrorMessage = errorMessage;
			}
		}

		/// <summary>
		/// Leaves the stored value untouched and replaces only the state and message.
		/// </summary>
		public void SetDataPointValue(DataPointAccessState accessState, string errorMessage = null) {
			lock (this) {
				SetAccessState(accessState);
				m_ErrorMessage = errorMessage;
			}
		}

		/// <summary>
		/// These overloads store the given AccessState directly, with no mapping and no exception
		/// for any state.
		/// </summary>
		public void SetDataPointValue(AccessState accessState, TValue newValue, string errorMessage) {
			lock (this) {
				m_CurrentValue = newValue;
				m_AccessState = accessState;
				m_ErrorMessage = errorMessage;
			}
		}

		public void SetDataPointValue(AccessState accessState, string errorMessage = null) {
			lock (this) {
				m_AccessState = accessState;
				m_ErrorMessage = errorMessage;
			}
		}

		public bool IsAlwaysOnline { get; set; }

		public DateTime LastAccessedOn {
			get {
				lock (this) {
					return m_LastAccessedOn;
				}
			}
		}

		public void SetLastAccessedOn() {
			lock (this) {
				m_LastAccessedOn = DateTime.Now;
			}
		}

		public void SetLastAccessedOnToNow() {
			lock (this) {
				m_LastAccessedOn = DateTime.Now;
			}
		}

		protected TValue GetCurrentValue() {
			lock (this) {
				return m_CurrentValue;
			}
		}

		public AccessState GetAccessState() {
			lock (this) {
				return m_AccessState;
			}
		}

		/// <summary>
		/// Builds "&lt;context id&gt;:&lt;unique name&gt;", where the context id depends on the
		/// endpoint access's context type, e.g. "ctx:A1.Temp".
		/// </summary>
		public static string GetOnlineDataPointId(DataPointInfo dataPoint, DataPointAccessContext context) {
			if (dataPoint == null) {
				throw new ArgumentNullException(nameof(dataPoint));
			}

			if (context == null) {
				throw new ArgumentNullException(nameof(context));
			}

			return DataPointEndPointContext.GetContextId(context, dataPoint.ManagedEndPointAccess.DataPointContextType) +
				   ":" + dataPoint.UniqueDataPointName;
		}

		/// <summary>
		/// Callers already hold the lock; C# locks are re-entrant, so locking again here does not
		/// deadlock.
		/// </summary>
		private void SetAccessState(DataPointAccessState accessState) {
			lock (this) {
				switch (accessState) {
					case DataPointAccessState.DataPointNotFound:
						m_AccessState = AccessState.NotAvailable;
						break;
					case DataPointAccessState.Error:
						m_AccessState = AccessState.Failure;
						break;
					case DataPointAccessState.Valid:
						m_AccessState = AccessState.Succeeded;
						break;
					default:
						throw new NotSupportedException();
				}
			}
		}
	}

	[DebuggerDisplay("{ToString()}")]
	public class SimpleValueOnlineDataPoint : OnlineDataPoint<string> {
		public EndPointDataPoint EndPointDataPoint { get; }

		public override bool HasRequestParameters => false;

		/// <summary>
		/// The protected constructor leaves allDataPoints unused, and only the script subclass
		/// needs it.
		/// </summary>
		protected SimpleValueOnlineDataPoint([NotNull] DataPointInfo dataPointInfo, [NotNull] DataPointAccessContext context,
			[NotNull] IReadOnlyDictionary<string, DataPointInfo> allDataPoints) : base(dataPointInfo, context) {
			if (dataPointInfo == null) {
				throw new ArgumentNullException(nameof(dataPointInfo));
			}

			if (context == null) {
				throw new ArgumentNullException(nameof(context));
			}

			if (allDataPoints == null) {
				throw new ArgumentNullException(nameof(allDataPoints));
			}


			EndPointDataPoint = dataPointInfo.CreateEndPointDataPoint();
		}

		public static SimpleValueOnlineDataPoint Create([NotNull] DataPointInfo dataPointInfo, [NotNull] DataPointAccessContext context,
			[NotNull] IReadOnlyDictionary<string, DataPointInfo> allDataPoints, [NotNull] ScriptDataPointContext scriptDataPointContext) {
			if (dataPointInfo == null) {
				throw new ArgumentNullException(nameof(dataPointInfo));
			}

			if (context == null) {
				throw new ArgumentNullException(nameof(context));
			}

			if (allDataPoints == null) {
				throw new ArgumentNullException(nameof(allDataPoints));
			}

			if (scriptDataPointContext == null) {
				throw new ArgumentNullException(nameof(scriptDataPointContext));
			}

			if (dataPointInfo.IsScript) {
				return SimpleValueScriptOnlineDataPoint.CreateScriptOnlineDataPoint(dataPointInfo, context, allDataPoints,
					scriptDataPointContext);
			}
			else {
				return new SimpleValueOnlineDataPoint(dataPointInfo, context, allDataPoints);
			}
		}

		/// <summary>
		/// Null throws and the value must be a DataPointValueResult. States other than Valid,
		/// DataPointNotFound and Error make the mapping overload throw NotSupportedException.
		/// </summary>
		public override void SetGenericDataPointValue([NotNull] object value, EndPointOperationResult bulkReadResult) {
			if (value == null) {
				throw new ArgumentNullException(nameof(value));
			}

			var newValue = (DataPointValueResult)value;
			string errorMessage = null;

			if (newValue.AccessState != DataPointAccessState.Valid) {
				errorMessage = newValue.ErrorMessage;

				if (string.IsNullOrEmpty(errorMessage) && !bulkReadResult.IsSucceeded) {
					errorMessage = bulkReadResult.ErrorMessage;
				}
			}

			SetDataPointValue(newValue.AccessState, newValue.Value, errorMessage);
		}

		public StatusValue GetStatusValue() {
			var valueAccess = GetDataPointValue();

			return new StatusValue() { AccessState = valueAccess.AccessState, Value = valueAccess.Value };
		}

		/// <summary>
		/// A non-script point needs only itself to be read from the endpoint.
		/// </summary>
		public virtual List<SimpleValueOnlineDataPoint> GetRequiredDataPointsForReadingRecursive() {
			return new List<SimpleValueOnlineDataPoint>(new[] { this });
		}

		public override string ToString() {
			return $"{nameof(SimpleValueOnlineDataPoint)}"
				   + $": {UniqueDataPointName}: Status={GetAccessState()} Value={GetCurrentValue()}";
		}
	}

	[DebuggerDisplay("{ToString()}")]
	internal sealed class SimpleValueScriptOnlineDataPoint : SimpleValueOnlineDataPoint {
		/// <summary>
		/// Input points of the read script, in script order, each with the type used to convert its
		/// invariant string value.
		/// </summary>
		private readonly List<Tuple<SimpleValueOnlineDataPoint, SourceValueType>> m_ReadScriptInParameters;
		private readonly ScriptDataPointInfo m_ScriptDataPointInfo;
		private readonly ScriptDataPoint m_ScriptDataPoint;
		private readonly ScriptDataPointContext m_ScriptDataPointContext;

		private SimpleValueScriptOnlineDataPoint([NotNull] DataPointInfo dataPointInfo, [NotNull] DataPointAccessContext context,
			[NotNull] IReadOnlyDictionary<string, DataPointInfo> allDataPoints, [NotNull] ScriptDataPointContext scriptDataPointContext) :
			base(dataPointInfo, context, allDataPoints) {
			if (scriptDataPointContext == null) {
				throw new ArgumentNullException(nameof(scriptDataPointContext));
			}

			m_ScriptDataPointContext = scriptDataPointContext;

			if (!dataPointInfo.IsScript) {
				throw new NotSupportedException();
			}

			m_ScriptDataPointInfo = (ScriptDataPointInfo)dataPointInfo.DataPointData.AdditionalInfo;
			m_ScriptDataPoint = scriptDataPointContext.GetScriptDataPoint(dataPointInfo.UniqueDataPointName, m_ScriptDataPointInfo);
			// This must run last, because CreateReadScriptInParameters reads m_ScriptDataPointInfo
			// and m_ScriptDataPointContext.
			m_ReadScriptInParameters = CreateReadScriptInParameters(context, allDataPoints);
		}


		internal static SimpleValueScriptOnlineDataPoint CreateScriptOnlineDataPoint([NotNull] DataPointInfo dataPointInfo, [NotNull] DataPointAccessContext context,
			[NotNull] IReadOnlyDictionary<string, DataPointInfo> allDataPoints, [NotNull] ScriptDataPointContext scriptDataPointContext) {
			if (!dataPointInfo.IsScript) {
				throw new NotSupportedException();
			}

			return new SimpleValueScriptOnlineDataPoint(dataPointInfo, context, allDataPoints, scriptDataPointContext);
		}

		/// <summary>
		/// Collects the endpoint points beneath all inputs, but never the script point itself. A
		/// point reached through several inputs appears once per path, since nothing removes
		/// duplicates.
		/// </summary>
		public override List<SimpleValueOnlineDataPoint> GetRequiredDataPointsForReadingRecursive() {
			if (DataPointInfo.IsScript) {
				var result = new List<SimpleValueOnlineDataPoint>();

				if (m_ReadScriptInParameters != null) {
					foreach (var item in m_ReadScriptInParameters) {
						result.AddRange(item.Item1.GetRequiredDataPointsForReadingRecursive());
					}
				}

				return result;
			}
			else {
				return new List<SimpleValueOnlineDataPoint>(new[] { this });
			}
		}

		/// <summary>
		/// Script points take no endpoint results; their value comes only from UpdateScriptValue.
		/// </summary>
		public override void SetGenericDataPointValue(object value, EndPointOperationResult bulkReadResult) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Each read re-runs the script. Inputs are read through their override, so their
		/// LastAccessedOn is not updated and their own lock is not taken.
		/// </summary>
		protected internal override DataPointValue GetDataPointValueOverride() {
			UpdateScriptValue();

			return new DataPointValue(GetCurrentValue(), GetAccessState());
		}

		private List<Tuple<SimpleValueOnlineDataPoint, SourceValueType>> CreateReadScriptInParameters(
			DataPointAccessContext context, IReadOnlyDictionary<string, DataPointInfo> allDataPoints) {
			var result = new List<Tuple<SimpleValueOnlineDataPoint, SourceValueType>>();

			// With no read script or no inputs, the list stays empty and the script runs with no
			// parameters.
			if (m_ScriptDataPointInfo.ReadScript?.InParameters.AnyAllowNull() == true) {
				foreach (var parameter in m_ScriptDataPointInfo.ReadScript.InParameters) {
					DataPointInfo dataPointInfo = null;

					if (!string.IsNullOrEmpty(parameter.DataPoint)) {
						allDataPoints.TryGetValue(parameter.DataPoint, out dataPointInfo);
					}

					// One unresolved input (empty name or unknown key) discards all inputs
					// collected so far.
					if (dataPointInfo == null) {
						//NO incomplete lists and do not return exception, as _readInParameters already partial filled
						return new List<Tuple<SimpleValueOnlineDataPoint, SourceValueType>>();
					}

					// Builds a fresh input instance, which recurses through Create when the input
					// is itself a script point.
					var point = Create(dataPointInfo, context, allDataPoints, m_ScriptDataPointContext);
					result.Add(new Tuple<SimpleValueOnlineDataPoint, SourceValueType>(point, parameter.SourceValueType));
				}
			}

			return result;
		}

		/// <summary>
		/// Failed inputs are passed with a null value and their state as an int, and successful
		/// ones are converted by source type. Error states outrank initializing ones. For example,
		/// inputs Succeeded and OperatorHasNoRights give ServiceIsOffline without calling the
		/// script. Other failure states such as Failure are passed on to the script instead.
		/// </summary>
		private void UpdateScriptValue() {
			var readInParameters = new List<ScriptParameterValue>();

			if (m_ReadScriptInParameters != null) {
				foreach (var item in m_ReadScriptInParameters) {
					var value = item.Item1.GetDataPointValueOverride();

					if (value.AccessState != AccessState.Succeeded) {
						readInParameters.Add(new ScriptParameterValue(item.Item1.UniqueDataPointName, null, (int)value.AccessState));
					}
					else {
						var valueString = value.Value;
						var convertedValueString = ScriptDataPointUtilities.ConvertFromInvariantString(valueString, item.Item2);

						var parameter = new ScriptParameterValue(item.Item1.UniqueDataPointName, convertedValueString, (int)value.AccessState);

						readInParameters.Add(parameter);
					}
				}
			}

			StatusValue scriptValue;

			if (readInParameters.Any(a => HasError((AccessState)a.AccessState))) {
				scriptValue = new StatusValue() { AccessState = AccessState.ServiceIsOffline };
			}
			else if (readInParameters.Any(a => IsConnecting((AccessState)a.AccessState))) {
				scriptValue = new StatusValue() { AccessState = AccessState.OnlineDataPointIsStillInitializing };
			}
			else {
				scriptValue = m_ScriptDataPoint.GetValue(readInParameters.ToArray());
			}

			// A null script result marks the channel missing but keeps the previously stored
			// value.
			if (scriptValue != null) {
				SetDataPointValue(scriptValue.AccessState, scriptValue.Value, GetBestErrorMessage(scriptValue.ErrorInfo));
			}
			else {
				SetDataPointValue(AccessState.OnlineDataPointChannelDoesNotExist);
			}
		}

		private static bool HasError(AccessState accessState) {
			return accessState == AccessState.OnlineDataPointChannelDoesNotExist
				   || accessState == AccessState.ServiceIsOffline
				   || accessState == AccessState.OperatorHasNoRights;
		}

		private static bool IsConnecting(AccessState accessState) {
			return accessState == AccessState.OnlineDataPointIsStillInitializing;
		}

		public override string ToString() {
			return $"{nameof(SimpleValueScriptOnlineDataPoint)}"
				   + $": {UniqueDataPointName}: Status={GetAccessState()} Value={GetCurrentValue()}";
		}


		/// <summary>
		/// Prefers the point-specific error text and falls back to the general read text, which may
		/// itself be null.
		/// </summary>
		private static string GetBestErrorMessage(DataPointReadErrorInfo errorInfo) {
			if (errorInfo == null) {
				return null;
			}

			if (!string.IsNullOrEmpty(errorInfo.DataPointErrorText)) {
				return errorInfo.DataPointErrorText;
			}

			return errorInfo.GeneralReadErrorText;
		}
	}
}
