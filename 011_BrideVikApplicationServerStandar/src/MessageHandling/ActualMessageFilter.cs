/*
 * Turns two comma-separated id strings into lists of longs and tests messages against them. Each
 * filter also keeps a numeric id, and every read of that id refreshes a last-access time. The
 * constructor parses both strings once. IsMatching then reads the class and group ids from the
 * message data, and both MessageFilterUtilities checks must pass. Reads of Id and writes of the
 * access time are guarded by a lock on the instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    [System.Diagnostics.DebuggerDisplay("{ToString()}")]
    internal class ActualMessageFilter
    {
        #region Private methods

        /// <summary>
        /// Returns null for a null or empty string, and otherwise one long per comma-separated
        /// part. long.Parse with default styles accepts surrounding spaces, so "1, 2" gives [1, 2].
        /// An empty part, as in "1,,2", or a non-number throws FormatException out of the
        /// constructor.
        /// </summary>
        private static List<long> GetParts(string filters)
        {
            List<string> sourceParts = null;
            if (!string.IsNullOrEmpty(filters))
            {
                sourceParts = filters.Split(',').ToList();
            }

            return sourceParts?
                .Select(a => long.Parse(a, CultureInfo.InvariantCulture))
                .ToList();
        }

        #endregion

        #region private/protected attributes

        private readonly int m_Id;
        private DateTime m_IdLastAccessdOnUtc;

        #endregion

        #region Public attributes

        /// <summary>Gets the last UTC tick where the id was used.</summary>
        public DateTime IdLastAccessedOn => m_IdLastAccessdOnUtc;

        /// <summary>
        /// Null when no filter string was given; how a null list matches is left to
        /// MessageFilterUtilities.
        /// </summary>
        protected List<long> ClassIds { get; }
        protected List<long> GroupIds { get; }

        public int Id
        {
            get
            {
                lock (this)
                {
                    m_IdLastAccessdOnUtc = DateTime.UtcNow;
                }

                return m_Id;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ActualMessageFilter" /> class.
        /// </summary>
        internal ActualMessageFilter(string classIdsFilter, string groupIdsFilter, int filterId)
        {
            ClassIds = GetParts(classIdsFilter);
            GroupIds = GetParts(groupIdsFilter);
            m_Id = filterId;
            m_IdLastAccessdOnUtc = DateTime.UtcNow;
        }

        #endregion

        #region Public methods

        /// <summary>Gets a value indicating whether [is matching] [the specified message].</summary>
        /// <param name="actualMessage">The actual message.</param>
        /// <returns><c>true</c> if the specified actual message is matching; otherwise, <c>false</c>.</returns>
        public bool IsMatching([NotNull] ActualMessage actualMessage)
        {
            if (actualMessage == null)
            {
                throw new ArgumentNullException(nameof(actualMessage));
            }

            // Both checks must pass; the group check is not evaluated once the class check fails.
            long? messageClassId = actualMessage.MessageData.MessageClassId;
            long? messageGroupId = actualMessage.MessageData.MessageGroupId;
            return MessageFilterUtilities.IsClassMatching(messageClassId, ClassIds)
                   && MessageFilterUtilities.IsGroupMatching(messageGroupId, GroupIds);
        }

        /// <summary>
        /// Reading Id here also refreshes the last-access time.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(ActualMessageFilter)}"
                   + $": {nameof(ClassIds)}={string.Join(",", ClassIds ?? new List<long>())}; " +
                   $"{nameof(GroupIds)}={string.Join(",", GroupIds ?? new List<long>())}, {nameof(Id)}={Id}";
        }

        #endregion
    }
}
