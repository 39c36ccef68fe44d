using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BrideVik.EndpointAccessAdapter.WindowsApplication.Library
{
    /// <summary>
    /// Represents an internal application data point, this is, a value address
    /// of an application specific connection. Additionally information about available languages
    /// and/or logged users are stored (written) and made available (read) </summary>
    internal class ApplicationDataPoint
    {
        /// <summary>
        /// The context key used when no user or language is given. Other keys get a "C:" prefix, so
        /// a user or language literally named "Global" becomes "c:global" and never shares this
        /// entry.
        /// </summary>
        private const String m_GlobalContextId = "Global";
        
        /// <summary>
        /// Set by SetStringValueExternally and reset by ClearIsExternallyModified; always accessed
        /// under lock(this).
        /// </summary>
        private Boolean m_IsExternallyModified = false;

        /// <summary>
        /// Maps a context key (global, or "c:" plus a lowercased user or language) to that
        /// context's value; guarded by lock(this).
        /// </summary>
        private readonly Dictionary<String, ContextSpecificValue> m_ContextSpecificValues;

        private readonly IInternalApplicationDataPoints m_ApplicationDataPoints;
        private readonly object m_InitValue;
        /// <summary>
        /// When true, every language and user share the single global value.
        /// </summary>
        private readonly bool m_ForceGlobal;

        /// <summary>
        /// CR 1410918: to expose: Supported attribute values of a data point 
        /// - NonWritable 
        /// - WritableWithFeedback 
        /// - NonReadable (not supported yet, application should ask for that)
        /// </summary>
        public DataPointAccessMode AccessMode { get; private set; }

        /// <summary>
        /// Depending on the type the EndPoint must handle the data point differently,
        /// e.g. a string value in a data table cell must be handled differently than a string value data point
        /// CR 1271758, TechSpec 4.16.2.5: return type -> DataPointValueType
        /// </summary>
        public DataPointType Type { get; private set; }

        /// <summary>
        /// Empty or non-empty, but not null! </summary>
        public String Name { get; private set; }

        /// <summary>
        /// Create an application data point </summary>
        /// <param name="applicationDataPoints"></param>
        /// <param name="name">Non-null</param>
        /// <param name="accessMode"></param>
        /// <param name="type"></param>
        /// <param name="initValue">Non-null</param>
        /// <param name="forceGlobal"></param>
        internal ApplicationDataPoint(IInternalApplicationDataPoints applicationDataPoints, String name, DataPointAccessMode accessMode, DataPointType type, object initValue, bool forceGlobal)
        {
            // The collection is needed later to report external modifications.
            if (applicationDataPoints == null)
            {
                throw new ArgumentNullException(nameof(applicationDataPoints));
            }

            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // initValue seeds every context created later, so it must exist up front.
            if (initValue == null)
            {
                throw new ArgumentNullException(nameof(initValue));
            }

            m_ApplicationDataPoints = applicationDataPoints;
            this.Name = name;
            this.AccessMode = accessMode;
            this.Type = type;
            m_InitValue = initValue;
            m_ContextSpecificValues = new Dictionary<String, ContextSpecificValue>();
            m_ForceGlobal = forceGlobal;
        }

        /// <summary>
        /// Is externally modified or not </summary>
        public Boolean IsExternallyModified
        {
            get
            {
                // Locking keeps reads consistent with writers that set the flag inside the same
                // lock.
                lock (this)
                {
                    return m_IsExternallyModified;
                }
            }
        }

        /// <summary>
        /// A user outranks a language. The key is lowercased invariantly, so "de-DE" and "de-de"
        /// map to the same key, "c:de-de".
        /// </summary>
        private string GetContextId(string languageId, string user)
        {
            if (m_ForceGlobal)
            {
                return m_GlobalContextId;
            }

            if (!String.IsNullOrEmpty(user))
            {
                return ("C:" 
                        + user).ToLowerInvariant();
            }
            
            else if (!String.IsNullOrEmpty(languageId))
            {
                return ("C:" 
                        + languageId).ToLowerInvariant();
            }

            return m_GlobalContextId;
        }
        
        /// <summary>
        /// Same key scheme as the two-argument overload, for callers that have already chosen
        /// between user and language.
        /// </summary>
        private string GetContextId(string languageOrUser)
        {
            if (m_ForceGlobal)
            {
                return m_GlobalContextId;
            }

            if (!String.IsNullOrEmpty(languageOrUser))
            {
                return ("C:" 
                        + languageOrUser).ToLowerInvariant();
            }
            
            return m_GlobalContextId;
        }

        /// <summary>
        /// Looks up the value. Uses context specific values as fallback </summary>
        public object GetValue(String languageOrUser)
        {
            // If the context has no value, the global one is returned. Reading it creates the
            // global entry with the init value if it is absent.
            lock (this)
            {
                var p_ContextId = GetContextId(languageOrUser);
                return this.GetContextSpecificValue(p_ContextId, ContextSpecificValueAccessMode.UseGlobalAsFallback).Value;
            }
        }
        
        /// <summary>
        /// Looks up the value. Uses context specific values as fallback </summary>
        public object GetValue(String languageId, String user)
        {
            lock (this)
            {
                var p_ContextId = GetContextId(languageId, user);
                return this.GetContextSpecificValue(p_ContextId, ContextSpecificValueAccessMode.UseGlobalAsFallback).Value;
            }
        }

        /// <summary>
        /// Set a new value </summary>
        public void SetValue(object newValue, String languageOrUser)
        {
            // The key depends only on readonly fields and arguments, so it can be computed outside
            // the lock.
            var p_ContextId = GetContextId(languageOrUser);
            lock (this)
            {
                var p_Value = this.GetContextSpecificValue(p_ContextId, ContextSpecificValueAccessMode.CreateIfNotAvailable);
                
                // Every set bumps the id, so a reader holding an older id no longer matches and
                // gets the full value.
                p_Value.ModificationId = p_Value.ModificationId + 1;
                p_Value.Value = newValue;

                if (Type == DataPointType.DataTable && p_Value.ModificationIdInfos != null)
                {
                    // value was set by the caller, that means we can't detect which changes were made
                    // in the last modification => GetDataTableValue will return the whole value
                    p_Value.ModificationIdInfos.Clear();
                }
            }
        }

        /// <summary>
        /// Returns rows for the caller's context. dataTable is null if the caller is up to date; it
        /// holds only the appended rows when areAdded is true, and the whole table otherwise.
        /// modificationId is the id to send back next time.
        /// </summary>
        internal void GetDataTableValue(String languageId, String user, String lastModificationId, out IEnumerable<String[]> dataTable, out Int64 modificationId, out Boolean areAdded)
        {
            var p_ContextId = GetContextId(languageId, user);
            lock (this)
            {
                var p_Value = this.GetContextSpecificValue(p_ContextId, ContextSpecificValueAccessMode.UseGlobalAsFallback);

                IEnumerable<string[]> p_QueryResult = null;
                var p_AreAnyAdded = false;

                if (!String.IsNullOrEmpty(lastModificationId))
                {
                    // The id must be an invariant integer string; anything else makes Parse throw.
                    var p_LastId = Int64.Parse(lastModificationId, CultureInfo.InvariantCulture);
                    // An id equal to the current one means nothing changed. areAdded is true, so
                    // the caller keeps its rows.
                    if (p_LastId == p_Value.ModificationId)
                    {
                        // we have already read this value => return no delta
                        dataTable = null;
                        modificationId = p_Value.ModificationId;
                        areAdded = true;
                        return;
                    }

                    // Only ids still held in the last 30 add records can be served as a delta;
                    // older or unknown ids fall through to the whole table.
                    if (p_Value.ModificationIdInfos != null)
                    {
                        var p_FoundInfo = p_Value.ModificationIdInfos.FirstOrDefault(a => a.ModificationId == p_LastId);
                        if (p_FoundInfo != null)
                        {
                            // we have the last modifcation id in our list -> calculate the delta rows
                            var p_TotalValues = (IEnumerable<string[]>)p_Value.Value;
                            var p_TotalValuesCount = p_TotalValues.Count();
                            var p_StartAddedIndex = p_FoundInfo.StartAddedIndex;
                            var p_DeltaValuesCount = p_TotalValuesCount - p_StartAddedIndex - 1;
                            p_QueryResult = p_TotalValues.
                                            Skip(p_TotalValuesCount - p_DeltaValuesCount).
                                            ToList();
                            p_AreAnyAdded = true;
                        }
                    }
                }

                if (p_QueryResult == null)
                {
                    // we don't know exactly what happend (e.g. value set over IApplicationDataPoint)
                    // -> return the whole table
                    p_QueryResult = (IEnumerable<string[]>) p_Value.Value;
                }

                dataTable = p_QueryResult;
                modificationId = p_Value.ModificationId;
                areAdded = p_AreAnyAdded;
            }
        }

        internal void AddDataTableRows(String languageOrUser, IEnumerable<String[]> addedRows, int maxCount)
        {
            // An empty batch returns before locking and leaves the id unchanged, so readers see no
            // change. addedRows is enumerated again by AddRange, so it must be re-enumerable.
            if (!addedRows.Any())
            {
                return;
            }

            var p_ContextId = GetContextId(languageOrUser);
            lock (this)
            {
                var p_Value = this.GetContextSpecificValue(p_ContextId, ContextSpecificValueAccessMode.CreateIfNotAvailable);

                // Initial or SetValue values may be arrays; they are converted to a List once so
                // later appends are cheap.
                var p_ResultList = p_Value.Value as List<string[]>;
                if (p_ResultList == null)
                {
                    // status is status quo, but make sure it is a list to make performance OK for several consumers
                    p_ResultList = new List<string[]>((IEnumerable<string[]>)p_Value.Value);
                    p_Value.Value = p_ResultList;
                }

                // calculate adding info
                var p_StartAddedIndex = p_ResultList.Count;
                p_ResultList.AddRange(addedRows);
                p_Value.ModificationId = p_Value.ModificationId + 1;
                if (p_Value.ModificationIdInfos == null)
                {
                    p_Value.ModificationIdInfos = new List<ModificationIdInfo>();
                }

                p_Value.ModificationIdInfos.Add(new ModificationIdInfo(p_Value.ModificationId, p_StartAddedIndex));
                // Keeps at most 30 add records, dropping the oldest first.
                if (p_Value.ModificationIdInfos.Count > 30)
                {
                    p_Value.ModificationIdInfos.RemoveAt(0);
                }

                // after adding, remove old items in block
                var p_ExceedCount = p_ResultList.Count - maxCount;
                if (p_ExceedCount > 0)
                {
                    p_ResultList.RemoveRange(0, p_ExceedCount);
                    // Iterates over a copy because entries are removed from the list inside the
                    // loop.
                    foreach (var p_Info in p_Value.ModificationIdInfos.ToArray())
                    {
                        p_Info.StartAddedIndex -= p_ExceedCount;
                        // Records whose start would fall at or before the first kept row are
                        // dropped, so those ids get the whole table on the next read.
                        if (p_Info.StartAddedIndex <= 0)
                        {
                            p_Value.ModificationIdInfos.Remove(p_Info);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The virtual endpoint uses tihs method to set the value of the datapoint </summary>
        /// <param name="newValue">New value</param>
        /// <param name="languageId"></param>
        /// <param name="userId"></param>
        public void SetStringValueExternally(String newValue, String languageId, String userId)
        {
            lock (this)
            {
                var p_ContextId = GetContextId(languageId, userId);
                // Writes the value only; ModificationId and ModificationIdInfos are left
                // unchanged.
                this.GetContextSpecificValue(p_ContextId, ContextSpecificValueAccessMode.CreateIfNotAvailable).Value = newValue;
                m_IsExternallyModified = true;
                // The notification gets the user if one is set, else the language, mirroring the
                // precedence used to build the context key.
                var p_LanguageOrUser = userId;
                if (String.IsNullOrEmpty(p_LanguageOrUser))
                {
                    p_LanguageOrUser = languageId;
                }
                // Called while this point's lock is still held.
                m_ApplicationDataPoints.DataPointExternallyModified(this, p_LanguageOrUser);
            }
        }

        /// <summary>
        /// Implementation detail of ReadModifications </summary>
        public void ClearIsExternallyModified()
        {
            lock (this)
            {
                m_IsExternallyModified = false;
            }
        }

        /// <summary>
        /// Helper that checks if a datapoint has specified DataPointType </summary>
        /// <param name="type"></param>
        public void CheckAccessByType(DataPointType type)
        {
            // Guards typed access, such as table operations on a point registered as another type.
            if (type != this.Type)
            {
                throw new NotSupportedException("Type error: The datapoint '" 
                                                + this.Name 
                                                + "' is not registered with requested type DataPointType." 
                                                + type.ToString());
            }
        }

        /// <summary>
        /// Returns the stored value for a key. CreateIfNotAvailable seeds a new entry from the init
        /// value, and UseGlobalAsFallback redirects to the global entry, creating it if needed.
        /// lock(this) is re-entrant, so calls from methods already holding it are fine.
        /// </summary>
        private ContextSpecificValue GetContextSpecificValue(String contextId, ContextSpecificValueAccessMode mode)
        {
            lock (this)
            {
                ContextSpecificValue p_Value;
                if (!m_ContextSpecificValues.TryGetValue(contextId, out p_Value))
                {
                    if (mode == ContextSpecificValueAccessMode.ErrorIfNotAvailable)
                    {
                        throw new NotSupportedException("Value not found for specified language/user");
                    }
                    else if (mode == ContextSpecificValueAccessMode.CreateIfNotAvailable)
                    {
                        p_Value = new ContextSpecificValue();
                        var p_InitValue = m_InitValue;
                        if (p_InitValue is IEnumerable<String[]>)
                        {
                            // Each context gets its own array copy of a table init value, so
                            // contexts never share one sequence.
                            p_InitValue = ((IEnumerable<String[]>)p_InitValue).ToArray();
                        }
                        p_Value.Value = p_InitValue;
                        m_ContextSpecificValues.Add(contextId, p_Value);
                    }
                    else if (mode == ContextSpecificValueAccessMode.UseGlobalAsFallback)
                    {
                        // The global entry is always created on demand, so this fallback never
                        // returns null.
                        return GetContextSpecificValue(m_GlobalContextId, ContextSpecificValueAccessMode.CreateIfNotAvailable);
                    }
                }

                return p_Value;
            }
        }

        /// <summary>
        /// Records that rows appended under ModificationId begin at StartAddedIndex; the index
        /// shifts when old rows are trimmed.
        /// </summary>
        public class ModificationIdInfo
        {
            public int ModificationId { get; private set; }
            public int StartAddedIndex { get; set; }

            public ModificationIdInfo(int modificationId, int startAddedIndex)
            {
                ModificationId = modificationId;
                StartAddedIndex = startAddedIndex;
            }
        }

        /// <summary>
        /// Per-context state: the current value, a counter bumped on every SetValue or append, and
        /// recent add records, which stay null until the first append.
        /// </summary>
        public class ContextSpecificValue
        {
            public int ModificationId { get; set; }
            public object Value { get; set; }
            public List<ModificationIdInfo> ModificationIdInfos { get; internal set; }
        }

        /// <summary>
        /// Specify the method's behavior, if there is no context specific value </summary>
        public enum ContextSpecificValueAccessMode
        {
            /// <summary>
            /// Non existing value will be created with init value </summary>
            CreateIfNotAvailable = 0,

            /// <summary>
            /// The global value will be returned instead </summary>
            UseGlobalAsFallback,

            /// <summary>
            /// The operation will fail, if no value is available </summary>
            ErrorIfNotAvailable
        }
    }
}
