/*
 * Row of the message archive table, mapped through attributes from the SQLite library. Id is an
 * auto-incremented primary key filled in on insert, and TimeStamp carries an index.
 */
using System;
using SQLite;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    /// <summary>Represents a message table table entry.</summary>
    public class Message
    {
        #region Public attributes

        [PrimaryKey]
        [AutoIncrement]
        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public int Id { get; set; }

        [Indexed]
        public DateTime TimeStamp { get; set; }

        public long MessageId { get; set; }

        public string MessageParameters { get; set; }

        public int MessageState { get; set; }

        public bool IsAcknowledged { get; set; }

        public string AcknowledgedBy { get; set; }

        public string Context { get; set; }

        #endregion
    }
}
