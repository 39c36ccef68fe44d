/*
 * Keeps an in-memory time series of string values for one recording, with optional file
 * persistence and a modification counter that lets readers fetch only the rows added since their
 * last read. The owner passes in the managing data point values and calls SecondEllapsed every
 * second. When IsNewValueRequired returns true it calls AddNewValue, and it checks IsClearRequired
 * before calling Clear. The rows, the modification bookkeeping and the countdown are shared under
 * lock(this). An auto-save timer calls Save, which copies the rows under the lock and writes them
 * outside it. GetDataTableValue turns rows into time and value string pairs, with absolute or
 * relative times.
 */
namespace BrideVik.ApplicationServer.Standard.GlobalActions
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using App;
	using Interfaces;
	using Standard.Diagnosis;

	//--------------------------------------------------------------------------------------------------------------------

	internal sealed class RecordingDataPoint : IDisposable
	{
		#region private fields

		/// <summary>
		/// Seconds left until the next sample is due; SecondEllapsed decrements it, AddNewValue
		/// resets it to the interval, and a changed interval sets it to zero.
		/// </summary>
		private volatile int m_SecondsCountDown;
		private readonly List<RecordingDataTableRow> m_DataTable;
		private readonly List<ManagingDataPoint> m_ManagingDataPoints;
		private int? m_CurrentRecordingIntervalInSeconds;
		private int? m_CurrentMaxCacheSize;
		private string m_CurrentClearDataPointValue;
		private string m_CurrentRecordingConditionDataPointValue;
		/// <summary>
		/// Maps recent modification ids to the row index added by that modification, at most 30
		/// entries, so GetDataTableValue can send only later rows.
		/// </summary>
		private readonly List<ModificationIdInfo> m_ModificationIdInfos;
		/// <summary>
		/// Incremented by every AddNewValue call and by Clear; readers pass it back to ask what has
		/// changed since then.
		/// </summary>
		private int m_ModificationId;
		private readonly RecordingDataPointPersistence m_RecordingDataPointPersistence;
		private readonly AutoSaveTimer m_AutoSaveTimer;
		private readonly IDiagnosisAccess m_DiagnosisAccess;
		/// <summary>
		/// Set by any change to the rows and cleared after Save hands the rows to persistence, so
		/// the timer skips writes when nothing changed.
		/// </summary>
		private volatile bool m_IsDirty;
		/// <summary>
		/// Time stamp of the first row since the last clear; it is the base for relative times and
		/// is persisted with the rows.
		/// </summary>
		private DateTime? m_RecordingStartedOnUtc;

		#endregion

		#region constructors

		public RecordingDataPoint(
			DataPointDescription dataTableDataPoint, 
			string fullSimpleValueDataPointName, 
			DataPointRecordingData recordingInfo,
			RecordingDataPointPersistence persistence,
			IDiagnosisAccess diagnosisAccess)
		{
			if (dataTableDataPoint == null)
			{
				throw new ArgumentNullException(nameof(dataTableDataPoint));
			}
			if (fullSimpleValueDataPointName == null)
			{
				throw new ArgumentNullException(nameof(fullSimpleValueDataPointName));
			}
			if (recordingInfo == null)
			{
				throw new ArgumentNullException(nameof(recordingInfo));
			}
			RecordingInfo = recordingInfo;
			DataTableDataPoint = dataTableDataPoint;
			m_RecordingDataPointPersistence = persistence;
			m_DiagnosisAccess = diagnosisAccess;
			m_DataTable = new List<RecordingDataTableRow>();
			m_ModificationIdInfos = new List<ModificationIdInfo>();
			// Without persistence the table starts empty and no auto-save timer is created.
			if (m_RecordingDataPointPersistence != null)
			{
				RecordingLoadResult loadResult = m_RecordingDataPointPersistence.Load();
				m_DataTable = loadResult.Records;
				m_RecordingStartedOnUtc = loadResult.RecordingStartedOn;
				DataPointRecordingDiagnosisHelper.UpdateCounter(m_DiagnosisAccess, m_RecordingDataPointPersistence.FullDataTableDataPointName, m_DataTable.Count);
			}
			// A configured data point name makes that setting dynamic: the fixed value stays unset
			// until UpdateManagingDataPointValues delivers one, so with a dynamic interval
			// IsNewValueRequired returns false until then. The order of the entries added here is
			// the order of the values UpdateManagingDataPointValues expects.
			var managingDataPoints = new List<ManagingDataPoint>();
			if (!string.IsNullOrEmpty(recordingInfo.MaxCacheSizeDataPoint))
			{
				managingDataPoints.Add(new ManagingDataPoint(ManagingDataPointType.MaxCacheSize, recordingInfo.MaxCacheSizeDataPoint));
			}
			else
			{
				m_CurrentMaxCacheSize = recordingInfo.MaxCacheSize;
			}
			if (!string.IsNullOrEmpty(recordingInfo.RecordingIntervalInSecondsDataPoint))
			{
				managingDataPoints.Add(new ManagingDataPoint(ManagingDataPointType.RecordingIntervalInSeconds, recordingInfo.RecordingIntervalInSecondsDataPoint));
			}
			else
			{
				m_CurrentRecordingIntervalInSeconds = recordingInfo.RecordingIntervalInSeconds;
			}
			if (recordingInfo.RecordingCondition != null && !string.IsNullOrEmpty(recordingInfo.RecordingCondition.DataPoint))
			{
				managingDataPoints.Add(new ManagingDataPoint(ManagingDataPointType.RecordingCondition, recordingInfo.RecordingCondition.DataPoint));
			}
			if (recordingInfo.Clear != null && !string.IsNullOrEmpty(recordingInfo.Clear.DataPoint))
			{
				managingDataPoints.Add(new ManagingDataPoint(ManagingDataPointType.Clear, recordingInfo.Clear.DataPoint));
			}
			ManagingDataPointsCount = managingDataPoints.Count;
			m_ManagingDataPoints = managingDataPoints;
			FullDataTableDataPointName = dataTableDataPoint.FullName;
			FullRecordingDataPointName = fullSimpleValueDataPointName;
			m_SecondsCountDown = 0;
			if (persistence != null)
			{
				m_AutoSaveTimer = new AutoSaveTimer(Save);
			}
		}

		#endregion

		#region public properties

		public DataPointRecordingData RecordingInfo { get; private set; }
		public DataPointDescription DataTableDataPoint { get; private set; }
		public int ManagingDataPointsCount { get; private set; }
		public IEnumerable<ManagingDataPoint> ManagingDataPoints { get { return m_ManagingDataPoints; } }
		public string FullDataTableDataPointName { get; private set; }
		public string FullRecordingDataPointName { get; private set; }

		#endregion

		#region public methods

		public void GetRawData(out DateTime? startedOn, out RecordingDataTableRow[] rows)
		{
			lock (this)
			{
				startedOn = m_RecordingStartedOnUtc;
				rows = m_DataTable.ToArray();
			}
		}

		/// <summary>
		/// Returns all rows (Reset), only the rows after a known modification (AddendumOnly), or no
		/// rows when the caller already holds the current id (NothingChanged).
		/// </summary>
		public DataTableValue GetDataTableValue(string lastModificationId, int? maxRowCount)
		{
			lock (this)
			{
				RecordingDataTableRow[] dataTable = null;
				DataTableModificationType modificationType = DataTableModificationType.Reset;
				if (!string.IsNullOrEmpty(lastModificationId))
				{
					int lastId = int.Parse(lastModificationId, CultureInfo.InvariantCulture);
					if (lastId == m_ModificationId)
					{
						return new DataTableValue
						{
							AccessState = AccessState.Succeeded,
							ModificationId = m_ModificationId.ToString(CultureInfo.InvariantCulture),
							ModificationType = DataTableModificationType.NothingChanged
						};
					}
					if (m_ModificationIdInfos != null)
					{
						// Ids older than the 30 kept entries, or removed by trimming or Clear, are
						// not found and fall through to a full Reset.
						ModificationIdInfo info = m_ModificationIdInfos.FirstOrDefault(a => a.ModificationId == lastId);
						if (info != null)
						{
							List<RecordingDataTableRow> dataTable2 = m_DataTable;
							int dataTableCount = dataTable2.Count;
							int startAddedIndex = info.StartAddedIndex;
							// Selects the rows after the one this modification added: with
							// StartAddedIndex 4 and 7 rows, addCount is 2 and Skip(5) returns rows
							// 5 and 6.
							int addCount = dataTableCount - startAddedIndex - 1;
							dataTable = dataTable2.Skip(dataTableCount - addCount).ToArray();
							modificationType = DataTableModificationType.AddendumOnly;
						}
					}
				}
				if (dataTable == null)
				{
					dataTable = m_DataTable.ToArray();
				}
				if (maxRowCount != null)
				{
					// Keeps only the newest rows: with 10 rows and maxRowCount 3, the first 7 are
					// skipped.
					dataTable = dataTable.Skip(Math.Max(0, dataTable.Length - maxRowCount.Value)).ToArray();
				}
				IEnumerable<string[]> allRows = new List<string[]>();
				if (RecordingInfo.TimeValueType == TimeValueType.Relative)
				{
					// With no rows, relative mode returns an empty table.
					if (dataTable.Any())
					{
						allRows = GetRelativeTimes(dataTable, m_RecordingStartedOnUtc);
					}
				}
				else
				{
					allRows = GetAbsoluteTimes(dataTable);
				}
				return new DataTableValue
				{
					AccessState = AccessState.Succeeded,
					ModificationId = m_ModificationId.ToString(CultureInfo.InvariantCulture),
					ModificationType = modificationType,
					DataTable = allRows.ToArray()
				};
			}
		}

		private IEnumerable<string[]> GetAbsoluteTimes(IEnumerable<RecordingDataTableRow> items)
		{
			RecordingDataTableRow[] allItems = items as RecordingDataTableRow[] ?? items.ToArray();
			var result = new List<string[]>(allItems.Count());
			try
			{
				foreach (RecordingDataTableRow item in allItems)
				{
					DateTime time = item.TimeStampUtc;
					string timeOut = time.ToString(CultureInfo.InvariantCulture);
					result.Add(new[] { timeOut, item.Value });
				}
				return result;
			}
			catch (Exception)
			{
			}
			return result;
		}

		/// <summary>
		/// Turns each row into its offset from the start in seconds plus its value; a start of
		/// 10:00:00 and a row at 10:01:30 give "90". Without a start time the result is empty.
		/// </summary>
		private static IEnumerable<string[]> GetRelativeTimes(IEnumerable<RecordingDataTableRow> items, DateTime? startedOn)
		{
			RecordingDataTableRow[] allItems = items as RecordingDataTableRow[] ?? items.ToArray();
			var result = new List<string[]>(allItems.Count());
			try
			{
				if (!startedOn.HasValue)
				{
					return result;
				}
				foreach (RecordingDataTableRow item in allItems)
				{
					TimeSpan ts = item.TimeStampUtc - startedOn.Value;
					string timeOut = ts.TotalSeconds.ToString(CultureInfo.InvariantCulture);
					result.Add(new[] { timeOut, item.Value });
				}
				return result;
			}
			catch (Exception)
			{
			}
			return result;
		}

		/// <summary>
		/// Callback of the auto-save timer and last step of Dispose; it does nothing if no row has
		/// changed since the last save.
		/// </summary>
		private void Save()
		{
			if (!m_IsDirty)
			{
				return;
			}
			if (m_RecordingDataPointPersistence != null)
			{
				RecordingDataTableRow[] dataTable;
				lock (this)
				{
					// The copy is taken under the lock so that the file write does not block
					// readers or AddNewValue.
					dataTable = m_DataTable.ToArray();
				}
				m_RecordingDataPointPersistence.Save(dataTable, m_RecordingStartedOnUtc);
				m_IsDirty = false;
			}
		}

		/// <summary>
		/// The counter can fall below zero while recording is inactive, and any value at or below
		/// zero still counts as due.
		/// </summary>
		public void SecondEllapsed()
		{
			lock (this)
			{
				m_SecondsCountDown--;
			}
		}

		/// <summary>
		/// Appends a row stamped with the current UTC time cut to whole seconds, records the
		/// modification, trims the oldest rows beyond the cache size and restarts the countdown. An
		/// exception is traced and reported to diagnosis as an error in place of the row count.
		/// </summary>
		public void AddNewValue(string newValue)
		{
			string errorMessage = null;
			int dataTableCount = 0;
			try
			{
				lock (this)
				{
					int initialSize = m_DataTable.Count;
					m_ModificationId++;
					DateTime newDate = GetWithoutMilliseconds(DateTime.UtcNow);
					// Row time stamps must rise strictly in whole seconds, so a second value
					// within the same second is dropped.
					if (m_DataTable.Count > 0 && m_DataTable[m_DataTable.Count - 1].TimeStampUtc >= newDate)
					{
						//do not add new value, the time stamp must be different
						return;
					}
					m_DataTable.Add(new RecordingDataTableRow(newDate, newValue));
					// The first row after loading an empty store, or after Clear, fixes the start
					// time used for relative output.
					if (m_RecordingStartedOnUtc == null)
					{
						m_RecordingStartedOnUtc = newDate;
					}
					m_ModificationIdInfos.Add(new ModificationIdInfo(m_ModificationId, initialSize));
					// Only the last 30 modifications can be answered with added rows alone.
					if (m_ModificationIdInfos.Count > 30)
					{
						m_ModificationIdInfos.RemoveAt(0);
					}
					int maxSize = GetMaxSize();
					// Trims the oldest rows: with a maximum of 100 and 101 rows, one row is
					// removed and every stored start index shifts down by one.
					int deletedItems = m_DataTable.Count - maxSize;
					if (deletedItems > 0)
					{
						m_DataTable.RemoveRange(0, deletedItems);
						foreach (ModificationIdInfo info in m_ModificationIdInfos.ToArray())
						{
							info.StartAddedIndex -= deletedItems;
							// An entry whose index reaches 0 or below is dropped, so a reader
							// holding its id gets a full Reset.
							if (info.StartAddedIndex <= 0)
							{
								//start added index is before first valid item in datatable
								m_ModificationIdInfos.Remove(info);
							}
						}
					}
					m_IsDirty = true;
					dataTableCount = m_DataTable.Count;
				}
				// Restarts the countdown from the current interval, or from 1 second when no
				// interval is known.
				m_SecondsCountDown = GetIntervalInSeconds();
			}
			catch (Exception ex)
			{
				AppTracer.WriteLine(ex, memberName: nameof(AddNewValue));
				errorMessage = ex.Message;
			}
			if (string.IsNullOrEmpty(errorMessage))
			{
				DataPointRecordingDiagnosisHelper.UpdateCounter(m_DiagnosisAccess, FullDataTableDataPointName, dataTableCount);
			}
			else
			{
				DataPointRecordingDiagnosisHelper.SetError(m_DiagnosisAccess, "Error in updating recording " + FullDataTableDataPointName + ": " + errorMessage);
			}
		}

		/// <summary>
		/// True when the countdown has run out, an interval is known and the recording condition
		/// matches; without an interval no value is ever requested.
		/// </summary>
		public bool IsNewValueRequired()
		{
			lock (this)
			{
				if (m_SecondsCountDown <= 0 && m_CurrentRecordingIntervalInSeconds != null)
				{
					if (IsActive())
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// With no condition, or no condition data point, the recording is always active. Otherwise
		/// the latest condition data point value, null if it was not read, is tested against the
		/// configured condition.
		/// </summary>
		private bool IsActive()
		{
			if (RecordingInfo.RecordingCondition == null)
			{
				return true;
			}
			if (string.IsNullOrEmpty(RecordingInfo.RecordingCondition.DataPoint))
			{
				return true;
			}
			return ConditionTypeUtilities.IsConditionMatching(RecordingInfo.RecordingCondition.Condition, RecordingInfo.RecordingCondition.CompareType, RecordingInfo.RecordingCondition.Parameter1, RecordingInfo.RecordingCondition.Parameter2, m_CurrentRecordingConditionDataPointValue, null);
		}

		private int GetIntervalInSeconds()
		{
			if (m_CurrentRecordingIntervalInSeconds == null)
			{
				return 1;
			}
			return m_CurrentRecordingIntervalInSeconds.Value;
		}

		/// <summary>
		/// Falls back to 100000 rows when no size is configured or the managing value is missing or
		/// not an integer.
		/// </summary>
		private int GetMaxSize()
		{
			if (m_CurrentMaxCacheSize == null)
			{
				return 100000;
			}
			return m_CurrentMaxCacheSize.Value;
		}

		/// <summary>
		/// newValues is read by position, one value per managing data point in the order the
		/// constructor built; a null or unsuccessful status becomes a null value.
		/// </summary>
		internal void UpdateManagingDataPointValues(StatusValue[] newValues)
		{
			lock (this)
			{
				if (newValues == null)
				{
					return;
				}
				for (int index = 0; index < m_ManagingDataPoints.Count; index++)
				{
					ManagingDataPoint managingDataPoint = m_ManagingDataPoints[index];
					StatusValue statusValue = newValues[index];
					string dataPointValue = null;
					if (statusValue != null && statusValue.AccessState == AccessState.Succeeded)
					{
						dataPointValue = statusValue.Value;
					}
					switch (managingDataPoint.Type)
					{
						case ManagingDataPointType.Clear:
							m_CurrentClearDataPointValue = dataPointValue;
							break;
						case ManagingDataPointType.RecordingIntervalInSeconds:
							int? oldValue = m_CurrentRecordingIntervalInSeconds;
							m_CurrentRecordingIntervalInSeconds = GetInt32Value(dataPointValue);
							// A changed interval sets the countdown to zero so the next check
							// samples at once under the new interval.
							if (oldValue != m_CurrentRecordingIntervalInSeconds)
							{
								m_SecondsCountDown = 0;
							}
							break;
						case ManagingDataPointType.RecordingCondition:
							m_CurrentRecordingConditionDataPointValue = dataPointValue;
							break;
						case ManagingDataPointType.MaxCacheSize:
							m_CurrentMaxCacheSize = GetInt32Value(dataPointValue);
							break;
						default:
							throw new ArgumentOutOfRangeException();
					}
				}
			}
		}

		/// <summary>
		/// Returns null for null, empty or non-integer text; NumberStyles.Any with the invariant
		/// culture also accepts forms such as " 5 " or "1,000".
		/// </summary>
		private int? GetInt32Value(string dataPointValue)
		{
			if (string.IsNullOrEmpty(dataPointValue))
			{
				return null;
			}
			int result;
			if (int.TryParse(dataPointValue, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
			{
				return result;
			}
			return null;
		}

		#endregion

		#region internal methods

		/// <summary>
		/// Clearing is due while the current value of the clear data point equals the configured
		/// execute value, compared as strings.
		/// </summary>
		internal bool IsClearRequired()
		{
			if (RecordingInfo.Clear == null)
			{
				return false;
			}
			if (string.IsNullOrEmpty(RecordingInfo.Clear.DataPoint))
			{
				return false;
			}
			if (RecordingInfo.Clear.ExecuteValue == m_CurrentClearDataPointValue)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Empties the rows and the modification history and advances the id, so every reader gets
		/// a Reset; the next AddNewValue sets a new start time.
		/// </summary>
		internal void Clear()
		{
			lock (this)
			{
				m_DataTable.Clear();
				m_ModificationIdInfos.Clear();
				m_ModificationId++;
				m_IsDirty = true;
				m_RecordingStartedOnUtc = null;
				AppTracer.WriteLine($"{FullDataTableDataPointName}: Clearing; m_ModificationId = {m_ModificationId}", System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Disposes the auto-save timer, then writes any unsaved rows one last time.
		/// </summary>
		public void Dispose()
		{
			if (m_AutoSaveTimer != null)
			{
				m_AutoSaveTimer.Dispose();
			}
			Save();
		}

		#endregion

		/// <summary>
		/// Drops the milliseconds and smaller ticks but keeps Kind, so 12:00:05.730 becomes
		/// 12:00:05.
		/// </summary>
		private DateTime GetWithoutMilliseconds(DateTime date)
		{
			return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, date.Kind);
		}
	}

	//--------------------------------------------------------------------------------------------------------------------

	public class RecordingDataTableRow
	{
		public RecordingDataTableRow(DateTime timeStamp, string value)
		{
			TimeStampUtc = timeStamp;
			Value = value;
		}

		public DateTime TimeStampUtc { get; private set; }
		public string Value { get; private set; }
	}

	/// <summary>
	/// Rows and start time read back from persistence; the start is null when nothing was stored.
	/// </summary>
	public class RecordingLoadResult
	{
		public RecordingLoadResult(List<RecordingDataTableRow> records, DateTime? recrodingStartsOn)
		{
			Records = records;
			RecordingStartedOn = recrodingStartsOn;
		}

		public List<RecordingDataTableRow> Records { get; private set; }

		public DateTime? RecordingStartedOn { get; private set; }
	}

	public class RequestDataTableEventArgs : EventArgs
	{
		public IEnumerable<string[]> DataTable { get; set; }
	}

	//--------------------------------------------------------------------------------------------------------------------
}
