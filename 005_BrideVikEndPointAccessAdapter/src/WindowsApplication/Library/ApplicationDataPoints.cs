/*
 * Keeps a registry of named data points of four kinds (text, numeric, yes/no, table) and serves
 * them two ways: the application uses typed get and set methods, and read, write and table-read
 * requests arrive through a DataPointRequestListener. Every access needs a name registered first;
 * names match case-insensitively. Numeric and yes/no values are held as invariant-culture strings,
 * so both sides exchange the same text. Before serving a read, the class raises
 * UpdateDataPointsRequested so the application can refresh the requested points. After a validated
 * external write it raises DataPointsExternallyModified. Points reported through the
 * IInternalApplicationDataPoints callback are queued in a shared, locked list that
 * GetExternallyModifiedDataPoints drains.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Diagnostics;
using System.Collections;
using BrideVik.EndpointAccessAdapter.WindowsApplication.Library.NativeAccess;

namespace BrideVik.EndpointAccessAdapter.WindowsApplication.Library
{
    public sealed class ApplicationDataPoints : IDisposable, IInternalApplicationDataPoints
    {
        /// <summary>
        /// Registered points keyed by the lower-invariant name, so "Level" and "LEVEL" are one
        /// entry; the point itself keeps the name as it was registered.
        /// </summary>
        private readonly Dictionary<string, ApplicationDataPoint> m_AllDataPoints;
        /// <summary>
        /// Dispose sets this to null, and that null also marks that disposal has already happened.
        /// </summary>
        private DataPointRequestListener m_DataPointRequestListener;
        /// <summary>
        /// Set in Dispose and checked only by registration through CheckNotDisposed; volatile so a
        /// flag set on one thread is seen by another.
        /// </summary>
        private volatile bool m_IsDisposed;
        /// <summary>
        /// Queue of points reported as externally modified, also used as its own lock object; the
        /// interface callback adds entries and GetExternallyModifiedDataPoints removes them all at
        /// once.
        /// </summary>
        private readonly List<ModifiedDataPoint> m_PendingExternallyModifiedDataPoints;

        public event EventHandler<DataPointExternallyModifiedEventArgs> DataPointsExternallyModified;

        public event EventHandler<UpdateDataPointsRequestedEventArgs> UpdateDataPointsRequested;

        /// <summary>
        /// Creates and starts the listener on the given channel and hooks its three request events
        /// to the handlers below; until Register* calls are made, reads skip every address and
        /// writes reject it.
        /// </summary>
        public ApplicationDataPoints(string channelName)
        {
            if (channelName == null)
            {
                throw new ArgumentNullException(nameof(channelName));
            }
            m_AllDataPoints = new Dictionary<string, ApplicationDataPoint>();
            m_DataPointRequestListener = new DataPointRequestListener(channelName, false);
            m_DataPointRequestListener.Start();
            m_PendingExternallyModifiedDataPoints = new List<ModifiedDataPoint>();

            m_DataPointRequestListener.ReadValuesRequested += m_DataPointRequestListener_ReadValuesRequested;
            m_DataPointRequestListener.WriteValuesRequested += m_DataPointRequestListener_WriteValuesRequested;
            m_DataPointRequestListener.ReadDataTablesRequested += m_DataPointRequestListener_ReadDataTablesRequested;
        }

        /// <summary>
        /// Calling this more than once is harmless, because the null check makes later calls do
        /// nothing. The flag is set before the listener is torn down, so later registrations throw
        /// ObjectDisposedException; the get and set methods do not check the flag.
        /// </summary>
        public void Dispose()
        {
            if (m_DataPointRequestListener != null)
            {
                m_IsDisposed = true;
                m_DataPointRequestListener.Dispose();
                m_DataPointRequestListener.ReadValuesRequested -= m_DataPointRequestListener_ReadValuesRequested;
                m_DataPointRequestListener.WriteValuesRequested -= m_DataPointRequestListener_WriteValuesRequested;
                m_DataPointRequestListener.ReadDataTablesRequested -= m_DataPointRequestListener_ReadDataTablesRequested;
                m_DataPointRequestListener = null;
            }
        }

        /// <summary>
        /// A null initValue gives a text point whose value starts as an empty string.
        /// </summary>
        public void RegisterTextDataPoint(string dataPointName, DataPointAccessMode accessMode, string initValue = null, bool forceGlobal = false)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            RegisterDataPoint(dataPointName, accessMode, DataPointType.Text, initValue, forceGlobal);
        }

        /// <summary>
        /// The double reaches RegisterDataPoint boxed and is stored as invariant text, e.g. 2.5
        /// becomes "2.5" whatever the thread culture.
        /// </summary>
        public void RegisterNumericDataPoint(string dataPointName, DataPointAccessMode accessMode, double initValue = 0, bool forceGlobal = false)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            RegisterDataPoint(dataPointName, accessMode, DataPointType.Numeric, initValue, forceGlobal);
        }

        /// <summary>
        /// The bool is stored as "1" or "0", the same encoding SetYesNoValue uses.
        /// </summary>
        public void RegisterYesNoDataPoint(string dataPointName, DataPointAccessMode accessMode, bool initValue = false, bool forceGlobal = false)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            RegisterDataPoint(dataPointName, accessMode, DataPointType.YesNo, initValue, forceGlobal);
        }

        /// <summary>
        /// A null table becomes an empty row array before the point is created.
        /// </summary>
        public void RegisterDataTableDataPoint(string dataPointName, DataPointAccessMode accessMode, string[][] initValue = null, bool forceGlobal = false)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            RegisterDataPoint(dataPointName, accessMode, DataPointType.DataTable, initValue, forceGlobal);
        }

        /// <summary>
        /// Every getter resolves the name first, throwing NotSupportedException if it is not
        /// registered, then lets the point check its type before reading; languageOrUser is passed
        /// to GetValue as given.
        /// </summary>
        public string GetTextValue(string dataPointName, string languageOrUser = null)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            ApplicationDataPoint a = GetDataPoint(dataPointName);
            a.CheckAccessByType(DataPointType.Text);
            return (string)a.GetValue(languageOrUser);
        }

        public double GetNumericValue(string dataPointName, string languageOrUser = null)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            ApplicationDataPoint a = GetDataPoint(dataPointName);
            a.CheckAccessByType(DataPointType.Numeric);
            object value = a.GetValue(languageOrUser);
            // The stored text is parsed with NumberStyles.Any and the invariant culture, so
            // "1,000.5" gives 1000.5; text that does not parse yields a null double?, and .Value
            // then throws InvalidOperationException.
            return GetNumericFromString((string)value).Value;
        }

        public string[][] GetDataTableValue(string dataPointName, string languageOrUser = null)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            ApplicationDataPoint a = GetDataPoint(dataPointName);
            a.CheckAccessByType(DataPointType.DataTable);
            object value = a.GetValue(languageOrUser);
            // ToArray builds a new outer array, but the row arrays inside it are the instances
            // GetValue returned, not copies.
            return ((IEnumerable<string[]>)value).ToArray();
        }

        public bool GetYesNoValue(string dataPointName, string languageOrUser = null)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            ApplicationDataPoint a = GetDataPoint(dataPointName);
            a.CheckAccessByType(DataPointType.YesNo);
            object value = a.GetValue(languageOrUser);
            // Accepts "1", "0" or anything bool.TryParse takes after trimming, so " true " gives
            // true; other text makes .Value throw InvalidOperationException.
            return GetYesNoFromString((string)value).Value;
        }

        public void SetTextValue(string dataPointName, string newValue, string languageOrUser = null)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            ApplicationDataPoint a = GetDataPoint(dataPointName);
            a.CheckAccessByType(DataPointType.Text);
            // The text goes to the point as given; a null newValue is not rejected here.
            a.SetValue(newValue, languageOrUser);
        }

        public void SetNumericValue(string dataPointName, double newValue, string languageOrUser = null)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            ApplicationDataPoint a = GetDataPoint(dataPointName);
            a.CheckAccessByType(DataPointType.Numeric);
            // Invariant formatting keeps the decimal separator a dot, e.g. 0.25 is stored as
            // "0.25" even under a culture that writes "0,25", so GetNumericValue parses it back
            // correctly.
            a.SetValue(newValue.ToString(CultureInfo.InvariantCulture), languageOrUser);
        }

        public void SetYesNoValue(string dataPointName, bool newValue, string languageOrUser = null)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            ApplicationDataPoint a = GetDataPoint(dataPointName);
            a.CheckAccessByType(DataPointType.YesNo);
            // Stored as "1" for true and "0" for false.
            a.SetValue((!newValue) ? "0" : "1", languageOrUser);
        }

        public void SetDataTableValue(string dataPointName, string[][] newValue, string languageOrUser = null)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            // Unlike the other setters, this one refuses a null value, and all the column
            // overloads below end up here.
            if (newValue == null)
            {
                throw new ArgumentNullException(nameof(newValue));
            }
            ApplicationDataPoint a = GetDataPoint(dataPointName);
            a.CheckAccessByType(DataPointType.DataTable);
            a.SetValue(newValue, languageOrUser);
        }

        public void SetDataTableValue(string dataPointName, string[] column1, string languageOrUser = null)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            if (column1 == null)
            {
                throw new ArgumentNullException(nameof(column1));
            }
            // The single column becomes a table with one cell per row before the full setter
            // checks the type.
            SetDataTableValue(dataPointName, CreateDataTableValue(column1), languageOrUser);
        }

        public void SetDataTableValue(string dataPointName, string[] column1, string[] column2, string languageOrUser = null)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            if (column1 == null)
            {
                throw new ArgumentNullException(nameof(column1));
            }
            if (column2 == null)
            {
                throw new ArgumentNullException(nameof(column2));
            }
            SetDataTableValue(dataPointName, CreateDataTableValue(column1, column2), languageOrUser);
        }

        public void SetDataTableValue(string dataPointName, string[] column1, string[] column2, string[] column3, string languageOrUser = null)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            if (column1 == null)
            {
                throw new ArgumentNullException(nameof(column1));
            }
            if (column2 == null)
            {
                throw new ArgumentNullException(nameof(column2));
            }
            if (column3 == null)
            {
                throw new ArgumentNullException(nameof(column3));
            }
            SetDataTableValue(dataPointName, CreateDataTableValue(column1, column2, column3), languageOrUser);
        }

        public void SetDataTableValue(string dataPointName, double[] column1, double[] column2)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            if (column1 == null)
            {
                throw new ArgumentNullException(nameof(column1));
            }
            if (column2 == null)
            {
                throw new ArgumentNullException(nameof(column2));
            }
            // The number and date overloads take no languageOrUser, so they write with null for
            // it. Each number or date is turned into invariant-culture text before the columns are
            // paired into rows.
            string[] cv1 = column1.Select(a => a.ToString(CultureInfo.InvariantCulture)).ToArray();
            string[] cv2 = column2.Select(a => a.ToString(CultureInfo.InvariantCulture)).ToArray();
            SetDataTableValue(dataPointName, CreateDataTableValue(cv1, cv2));
        }

        public void SetDataTableValue(string dataPointName, double[] column1)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            if (column1 == null)
            {
                throw new ArgumentNullException(nameof(column1));
            }
            string[] cv1 = column1.Select(a => a.ToString(CultureInfo.InvariantCulture)).ToArray();
            SetDataTableValue(dataPointName, CreateDataTableValue(cv1));
        }

        public void SetDataTableValue(string dataPointName, DateTime[] column1, double[] column2)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            if (column1 == null)
            {
                throw new ArgumentNullException(nameof(column1));
            }
            if (column2 == null)
            {
                throw new ArgumentNullException(nameof(column2));
            }
            // DateTime uses the invariant culture's default format, so the text does not depend on
            // the thread culture.
            string[] cv1 = column1.Select(a => a.ToString(CultureInfo.InvariantCulture)).ToArray();
            string[] cv2 = column2.Select(a => a.ToString(CultureInfo.InvariantCulture)).ToArray();
            SetDataTableValue(dataPointName, CreateDataTableValue(cv1, cv2));
        }

        public void AddDataTableRows(string dataPointName, string[][] newRows, int maxRowCount, string languageOrUser = null)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            if (newRows == null)
            {
                throw new ArgumentNullException(nameof(newRows));
            }
            ApplicationDataPoint a = GetDataPoint(dataPointName);
            a.CheckAccessByType(DataPointType.DataTable);
            // The type is checked here and again in AddDataTableRowsInternal; how maxRowCount
            // limits the table is decided by the point's AddDataTableRows.
            AddDataTableRowsInternal(dataPointName, newRows, maxRowCount, languageOrUser);
        }

        public void AddDataTableRows(string dataPointName, string[] column1, int maxRowCount)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            if (column1 == null)
            {
                throw new ArgumentNullException(nameof(column1));
            }
            // The column overloads pass no languageOrUser, so rows are added with null for it;
            // AddDataTableRowsInternal does the lookup and the type check.
            AddDataTableRowsInternal(
                dataPointName,
                CreateDataTableValue(column1),
                maxRowCount);
        }

        public void AddDataTableRows(string dataPointName, string[] column1, string[] column2, int maxRowCount)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            if (column1 == null)
            {
                throw new ArgumentNullException(nameof(column1));
            }
            if (column2 == null)
            {
                throw new ArgumentNullException(nameof(column2));
            }
            AddDataTableRowsInternal(
                dataPointName,
                CreateDataTableValue(column1, column2),
                maxRowCount);
        }

        public void AddDataTableRows(string dataPointName, double[] column1, int maxRowCount)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            if (column1 == null)
            {
                throw new ArgumentNullException(nameof(column1));
            }
            string[] columnString1 = column1.Select(a => a.ToString(CultureInfo.InvariantCulture)).ToArray();
            AddDataTableRowsInternal(
                dataPointName,
                CreateDataTableValue(columnString1),
                maxRowCount);
        }

        public void AddDataTableRows(string dataPointName, double[] column1, double[] column2, int maxRowCount)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            if (column1 == null)
            {
                throw new ArgumentNullException(nameof(column1));
            }
            if (column2 == null)
            {
                throw new ArgumentNullException(nameof(column2));
            }
            string[] columnString1 = column1.Select(a => a.ToString(CultureInfo.InvariantCulture)).ToArray();
            string[] columnString2 = column2.Select(a => a.ToString(CultureInfo.InvariantCulture)).ToArray();
            AddDataTableRowsInternal(
                dataPointName,
                CreateDataTableValue(columnString1, columnString2),
                maxRowCount);
        }

        public void AddDataTableRows(string dataPointName, DateTime[] column1, double[] column2, int maxRowCount)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            if (column1 == null)
            {
                throw new ArgumentNullException(nameof(column1));
            }
            if (column2 == null)
            {
                throw new ArgumentNullException(nameof(column2));
            }
            string[] columnString1 = column1.Select(a => a.ToString(CultureInfo.InvariantCulture)).ToArray();
            string[] columnString2 = column2.Select(a => a.ToString(CultureInfo.InvariantCulture)).ToArray();
            AddDataTableRowsInternal(
                dataPointName,
                CreateDataTableValue(columnString1, columnString2),
                maxRowCount);
        }

        public void AddDataTableRows(string dataPointName, string[] column1, string[] column2, string[] column3, int maxRowCount)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            if (column1 == null)
            {
                throw new ArgumentNullException(nameof(column1));
            }
            if (column2 == null)
            {
                throw new ArgumentNullException(nameof(column2));
            }
            if (column3 == null)
            {
                throw new ArgumentNullException(nameof(column3));
            }
            AddDataTableRowsInternal(
                dataPointName,
                CreateDataTableValue(column1, column2, column3),
                maxRowCount);
        }

        public bool HasExternallyModifiedDataPoints
        {
            get
            {
                // Taking the queue's lock keeps the count consistent with adds coming from the
                // callback.
                lock (m_PendingExternallyModifiedDataPoints)
                {
                    return m_PendingExternallyModifiedDataPoints.Count > 0;
                }
            }
        }

        /// <summary>
        /// Drains the queue under one lock. Each pending entry is returned once, its point's
        /// externally-modified flag is cleared, and the queue is emptied. The unlocked check first
        /// only saves the lock when nothing is pending; an entry added after a false result waits
        /// for the next call.
        /// </summary>
        public ModifiedDataPoint[] GetExternallyModifiedDataPoints()
        {
            if (!HasExternallyModifiedDataPoints)
            {
                return new ModifiedDataPoint[0];
            }
            ModifiedDataPoint[] result;
            lock (m_PendingExternallyModifiedDataPoints)
            {
                result = m_PendingExternallyModifiedDataPoints.ToArray();
                m_PendingExternallyModifiedDataPoints.ForEach(delegate (ModifiedDataPoint a)
                {
                    a.ApplicationDataPoint.ClearIsExternallyModified();
                });
                m_PendingExternallyModifiedDataPoints.Clear();
            }
            return result;
        }

        /// <summary>
        /// Handles a batch write in two passes. The first pass checks that each address is
        /// registered, is read-and-write and carries a value valid for its type. The first failure
        /// sets HasWriteErrors and returns before anything is written, so a batch with one bad
        /// point changes nothing.
        /// </summary>
        private void m_DataPointRequestListener_WriteValuesRequested(object sender, WriteDataPointsEventArgs e)
        {
            if (e.DataPoints == null)
            {
                return;
            }

            foreach (DataPoint dataPoint in e.DataPoints)
            {
                ApplicationDataPoint adp = GetDataPoint(dataPoint.Address, false);
                if (adp == null)
                {
                    Trace.WriteLine("ApplicationDataPointsm_DataPointRequestListener_WriteValuesRequested. DataPoint not found: " + dataPoint.Address);
                    e.HasWriteErrors = true;
                    return;
                }
                if (adp.AccessMode != DataPointAccessMode.ReadAndWrite)
                {
                    Trace.WriteLine("ApplicationDataPointsm_DataPointRequestListener_WriteValuesRequested. DataPoint must be ReadAndWrite: " + dataPoint.Address);
                    e.HasWriteErrors = true;
                    return;
                }
                if (!IsValidValue(adp.Type, dataPoint.Value))
                {
                    Trace.WriteLine("ApplicationDataPointsm_DataPointRequestListener_WriteValuesRequested. DataPoint type error: " + dataPoint.Address);
                    e.HasWriteErrors = true;
                    return;
                }
            }

            // The user name wins over the language id when both are given; the event entries carry
            // this one key, while the point itself receives both values.
            string languageOrUser = GetLanguageOrUser(e.User, e.LanguageId);
            List<ModifiedDataPoint> modifiedDataPoints = new List<ModifiedDataPoint>();
            // The second pass looks each point up again and stores the raw value with the
            // request's language id and user.
            foreach (DataPoint dataPoint2 in e.DataPoints)
            {
                ApplicationDataPoint applicationDataPoint = GetDataPoint(dataPoint2.Address, false);
                if (applicationDataPoint != null)
                {
                    // Panel values arrive as strings; a write to a table point never gets here,
                    // because the first pass refuses a string for a table.
                    applicationDataPoint.SetStringValueExternally(dataPoint2.Value as string, e.LanguageId, e.User);
                    modifiedDataPoints.Add(new ModifiedDataPoint(applicationDataPoint, languageOrUser));
                }
            }
            // One event covers the whole batch and is raised only after every point has been
            // stored.
            if (modifiedDataPoints.Count > 0)
            {
                OnDataPointsExternallyModified(modifiedDataPoints);
            }
        }

        /// <summary>
        /// Lets the application refresh the requested points through UpdateDataPointsRequested,
        /// then copies each registered point's current value into the request; unregistered
        /// addresses keep the value they arrived with.
        /// </summary>
        private void m_DataPointRequestListener_ReadValuesRequested(object sender, DataPointsEventArgs e)
        {
            if (e.DataPoints == null)
            {
                return;
            }
            // Any exception during lookup or reading is swallowed, so the request returns with the
            // points filled in so far and the rest unchanged.
            try
            {
                string languageOrUser = GetLanguageOrUser(e.User, e.LanguageId);
                string[] dataPoints = e.DataPoints.Select((DataPoint a) => a.Address).ToArray();
                OnUpdateDataPointsRequested(languageOrUser, dataPoints);
                foreach (DataPoint dataPoint in e.DataPoints)
                {
                    ApplicationDataPoint adp = GetDataPoint(dataPoint.Address, false);
                    if (adp != null)
                    {
                        dataPoint.Value = adp.GetValue(e.LanguageId, e.User);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Works like the plain read, but passes each request's LastModificationId to the point.
        /// The point returns the rows to send, the current modification id and the areAdded flag,
        /// and the id goes back as invariant text.
        /// </summary>
        private void m_DataPointRequestListener_ReadDataTablesRequested(object sender, DataTableDataPointsEventArgs e)
        {
            if (e.DataPoints == null)
            {
                return;
            }
            try
            {
                string languageOrUser = GetLanguageOrUser(e.User, e.LanguageId);
                string[] dataPoints = e.DataPoints.Select((DataTableDataPoint a) => a.Address).ToArray();
                OnUpdateDataPointsRequested(languageOrUser, dataPoints);
                foreach (DataTableDataPoint dataTableDataPoint in e.DataPoints)
                {
                    ApplicationDataPoint applicationDataPoint = GetDataPoint(dataTableDataPoint.Address, false);
                    if (applicationDataPoint != null)
                    {
                        applicationDataPoint.GetDataTableValue(e.LanguageId, e.User, dataTableDataPoint.LastModificationId, out IEnumerable<string[]> actualNativeValues, out long actualModificationId, out bool areAdded);
                        dataTableDataPoint.Value = actualNativeValues;
                        dataTableDataPoint.ModificationId = actualModificationId.ToString(CultureInfo.InvariantCulture);
                        dataTableDataPoint.AreAdded = areAdded;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only RegisterDataPoint calls this check.
        /// </summary>
        private void CheckNotDisposed()
        {
            if (m_IsDisposed)
            {
                throw new ObjectDisposedException("ApplicationObjects");
            }
        }

        /// <summary>
        /// Lower-invariant folding makes lookups case-insensitive without depending on the thread
        /// culture; null and empty names both map to null.
        /// </summary>
        private static string GetNormalizedDataPointName(string dataPointName)
        {
            if (string.IsNullOrEmpty(dataPointName))
            {
                return null;
            }
            return dataPointName.ToLowerInvariant();
        }

        /// <summary>
        /// Typed access and the request handlers both resolve points here. The handlers pass false
        /// so unknown addresses are skipped or reported instead of throwing. A null or empty name
        /// becomes a null key, which Dictionary.TryGetValue rejects with ArgumentNullException
        /// whatever throwOnError is.
        /// </summary>
        private ApplicationDataPoint GetDataPoint(string dataPointName, bool throwOnError = true)
        {
            string normalizedDataPointName = GetNormalizedDataPointName(dataPointName);
            lock (this)
            {
                if (!m_AllDataPoints.TryGetValue(normalizedDataPointName, out ApplicationDataPoint value))
                {
                    if (throwOnError)
                    {
                        throw new NotSupportedException("Datapoint '" + dataPointName + "' not registered.");
                    }
                    return null;
                }
                return value;
            }
        }

        /// <summary>
        /// Returns null for empty or unparsable text; it both validates incoming numeric writes and
        /// converts stored text in GetNumericValue.
        /// </summary>
        private static double? GetNumericFromString(string dataPointValue)
        {
            if (string.IsNullOrEmpty(dataPointValue))
            {
                return null;
            }
            if (!double.TryParse(dataPointValue, NumberStyles.Any, CultureInfo.InvariantCulture, out double result))
            {
                return null;
            }
            return result;
        }

        private static string GetStringFromNumeric(double numeric)
        {
            return numeric.ToString(CultureInfo.InvariantCulture);
        }

        private static string GetStringFromBool(bool b)
        {
            if (b)
            {
                return "1";
            }
            return "0";
        }

        /// <summary>
        /// Checks "1" and "0" first, then falls back to bool.TryParse, so "True" and "false" are
        /// accepted too; "yes" or "2" give null.
        /// </summary>
        private static bool? GetYesNoFromString(string dataPointValue)
        {
            if (string.IsNullOrEmpty(dataPointValue))
            {
                return null;
            }
            dataPointValue = dataPointValue.Trim();
            if (dataPointValue == "1")
            {
                return true;
            }
            if (dataPointValue == "0")
            {
                return false;
            }
            if (!bool.TryParse(dataPointValue, out bool result))
            {
                return null;
            }
            return result;
        }

        /// <summary>
        /// The table case must come first, since a table value is not a string. Other types accept
        /// a string or null: null passes for Text but fails for Numeric and YesNo, because both
        /// parsers return null for it. For example, "12.5" is a valid Numeric value and "abc" is
        /// not.
        /// </summary>
        private static bool IsValidValue(DataPointType type, object dataPointValue)
        {
            if (type == DataPointType.DataTable)
            {
                return IsDataTableValue(dataPointValue);
            }
            if (!(dataPointValue is string) && dataPointValue != null)
            {
                return false;
            }

            switch (type)
            {
                case DataPointType.Text:
                    return true;
                case DataPointType.Numeric:
                    return GetNumericFromString((string)dataPointValue).HasValue;
                case DataPointType.YesNo:
                    return GetYesNoFromString((string)dataPointValue).HasValue;
                // An unknown non-table type throws instead of counting as invalid.
                default:
                    throw new NotSupportedException("Unknown type");
            }
        }

        /// <summary>
        /// Any object implementing IEnumerable&lt;string[]&gt; counts, such as a string[][] or a
        /// List&lt;string[]&gt;.
        /// </summary>
        private static bool IsDataTableValue(object value)
        {
            return value is IEnumerable<string[]>;
        }

        /// <summary>
        /// Adds to the pending queue under its lock. Contains compares by ModifiedDataPoint's own
        /// equality, so a report equal to a queued one is not added twice before the next drain.
        /// </summary>
        void IInternalApplicationDataPoints.DataPointExternallyModified(ApplicationDataPoint dataPoint, string languageOrUser)
        {
            lock (m_PendingExternallyModifiedDataPoints)
            {
                ModifiedDataPoint value = new ModifiedDataPoint(dataPoint, languageOrUser);
                if (!m_PendingExternallyModifiedDataPoints.Contains(value))
                {
                    m_PendingExternallyModifiedDataPoints.Add(value);
                }
            }
        }

        /// <summary>
        /// The dictionary key is the folded name, but the point is built with the name as given.
        /// Bool and double init values are converted to the same "1"/"0" and invariant text the
        /// setters write; strings and tables pass unchanged. A duplicate such as "Temp" after
        /// "temp" throws NotSupportedException without changing the registry.
        /// </summary>
        private void RegisterDataPoint(string dataPointName, DataPointAccessMode accessMode, DataPointType type, object initValue, bool forceGlobal)
        {
            if (dataPointName == null)
            {
                throw new ArgumentNullException(nameof(dataPointName));
            }
            string normalizedDataPointName = GetNormalizedDataPointName(dataPointName);
            CheckNotDisposed();
            if (initValue == null)
            {
                initValue = GetDefaultInitValue(type);
            }
            else if (!(initValue is IEnumerable<string[]>) && !(initValue is string))
            {
                if (initValue is bool)
                {
                    initValue = GetStringFromBool((bool)initValue);
                }

                if (initValue is double)
                {
                    initValue = GetStringFromNumeric((double)initValue);
                }
            }
            ApplicationDataPoint value = new ApplicationDataPoint(this, dataPointName, accessMode, type, initValue, forceGlobal);
            lock (m_AllDataPoints)
            {
                if (m_AllDataPoints.ContainsKey(normalizedDataPointName))
                {
                    throw new NotSupportedException("Datapoint '" + dataPointName + "' already registered.");
                }
                m_AllDataPoints.Add(normalizedDataPointName, value);
            }
        }

        /// <summary>
        /// Through the typed getters these defaults read as 0, false, empty text and an empty
        /// table.
        /// </summary>
        private object GetDefaultInitValue(DataPointType type)
        {
            switch (type)
            {
                case DataPointType.Numeric:
                    return "0";
                case DataPointType.YesNo:
                    return "0";
                case DataPointType.Text:
                    return "";
                case DataPointType.DataTable:
                    return new string[0][];
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        /// <summary>
        /// Turns columns into rows, e.g. {"a","b"} and {"1","2"} become {{"a","1"},{"b","2"}}.
        /// column3 is compared only with column2, which already matches column1, and is ignored
        /// when column2 is null. Mismatched lengths throw NotSupportedException; empty columns give
        /// an empty table.
        /// </summary>
        private static string[][] CreateDataTableValue(string[] column1, string[] column2 = null, string[] column3 = null)
        {
            int num = 1;
            if (column2 != null)
            {
                if (column1.Length != column2.Length)
                {
                    throw new NotSupportedException("The length of column1 and column2 does not match.");
                }
                num = 2;
                if (column3 != null)
                {
                    if (column2.Length != column3.Length)
                    {
                        throw new NotSupportedException("The length of column2 and column3 does not match.");
                    }
                    num = 3;
                }
            }
            List<string[]> list = new List<string[]>();
            for (int i = 0; i < column1.Length; i++)
            {
                string[] value;
                switch (num)
                {
                    case 1:
                        value = new string[1]
                        {
                            column1[i]
                        };
                        break;
                    case 2:
                        value = new string[2]
                        {
                            column1[i],
                            column2[i]
                        };
                        break;
                    default:
                        value = new string[3]
                        {
                            column1[i],
                            column2[i],
                            column3[i]
                        };
                        break;
                }
                list.Add(value);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Every AddDataTableRows overload ends here: the point is resolved, checked to be a table,
        /// and given the rows and the limit.
        /// </summary>
        private void AddDataTableRowsInternal(string dataPointName, IEnumerable<string[]> newRows, int maxRowCount, string languageOrUser = null)
        {
            ApplicationDataPoint dataPoint = GetDataPoint(dataPointName);
            dataPoint.CheckAccessByType(DataPointType.DataTable);
            dataPoint.AddDataTableRows(languageOrUser, newRows, maxRowCount);
        }

        /// <summary>
        /// For example, user "op1" with language "en" gives "op1", and an empty user gives "en".
        /// </summary>
        private static string GetLanguageOrUser(string user, string language)
        {
            string text = user;
            if (string.IsNullOrEmpty(text))
            {
                text = language;
            }
            return text;
        }

        /// <summary>
        /// The handler is copied to a local so it cannot become null between the check and the
        /// call. A subscriber exception is traced and swallowed, so it does not reach the write
        /// handler after the values are already stored.
        /// </summary>
        private void OnDataPointsExternallyModified(List<ModifiedDataPoint> modifiedDataPoints)
        {
            EventHandler<DataPointExternallyModifiedEventArgs> dataPointsExternallyModified = this.DataPointsExternallyModified;
            if (dataPointsExternallyModified != null)
            {
                try
                {
                    dataPointsExternallyModified(this, new DataPointExternallyModifiedEventArgs(modifiedDataPoints));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                }
            }
        }

        /// <summary>
        /// Each requested address, registered or not and spelled as received, becomes a
        /// FullyQualifiedDataPoint with the same languageOrUser. Subscriber exceptions are traced
        /// and swallowed, so the read goes on with whatever values the points hold.
        /// </summary>
        private void OnUpdateDataPointsRequested(string languageOrUser, string[] dataPoints)
        {
            EventHandler<UpdateDataPointsRequestedEventArgs> updateDataPointsRequested = this.UpdateDataPointsRequested;
            if (updateDataPointsRequested != null)
            {
                UpdateDataPointsRequestedEventArgs e = new UpdateDataPointsRequestedEventArgs(dataPoints.Select((string a) => new FullyQualifiedDataPoint(languageOrUser, a)).ToArray());
                try
                {
                    updateDataPointsRequested(this, e);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                }
            }
        }
    }
}
