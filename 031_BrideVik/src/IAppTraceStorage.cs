using System.Collections.Generic;
using System.Linq;
using BrideVik;

namespace BrideVik
{
    /// <summary>
    /// Defines a store for traces. Traces are stored in any implementation of this interface. Traces are stored
    /// short term in the memory and might be stored persistently short or long term, depending on the implementation.
    /// </summary>
    public interface IAppTraceStorage
    {
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        void Initialize(string logsDirectory);

        /// <summary>
        /// Gets or sets the max count of months for which log entries are hold before they are deleted. Files are
        /// never deleted if no actual number of months is set.
        /// </summary>
        int? MaxHistoryInMonths { get; set; }

        /// <summary>
        /// Adds a trace entry for the current processing.
        /// </summary>
        /// <param name="entry">The instance of <see cref="AppTraceEntry" /> to add.</param>
        void AddEntry(AppTraceEntry entry);

        /// <summary>
        /// Returns a list of traces sorted from oldest to newest.
        /// </summary>
        /// <param name="categories">The filter for class of categories to return or <c>null</c> to get all trace
        /// categories.</param>
        /// <param name="maxCount">The max count of trace entries to return</param>
        /// <param name="lastId">Only entries with Id greater than the given id are included</param>
        IEnumerable<AppTraceEntry> GetLatestTraces(int[] categories, int maxCount, long?
            lastId);

        /// <summary>
        /// Returns a list of traces sorted from oldest to newest.
        /// </summary>
        /// <param name="categories">The filter for class of categories to return or <c>null</c> to get all trace
        /// categories.</param>
        /// <param name="maxCount">The max count of trace entries to return</param>
        /// <param name="lastId">Only entries with Id lower than the given id are included</param>
        IEnumerable<AppTraceEntry> GetHistoryTraces(int[] categories, int maxCount, long?
            lastId);

        /// <summary>
        /// Gets the highest log ID of all persisted entries. 
        /// </summary>
        /// <returns>Returns <c>null</c> if there are no persisted log entries.</returns>
        long? GetLatestPersistenceTraceId();

        /// <summary>
        /// Saves all new entries. This method can be called perodically to save entries from memory permanently.
        /// </summary>
        void Save();
    }
}
