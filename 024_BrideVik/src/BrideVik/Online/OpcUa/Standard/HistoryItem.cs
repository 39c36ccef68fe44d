/*
 * Immutable pair of a sample's timestamp and its value, kept in time order by HistoryList and
 * returned through HistoryListContent.
 */
using System;

namespace BrideVik.Online.OpcUa.Standard
{
    public class HistoryItem
    {
        public DateTime TimeStamp { get; private set; }

        public object Value { get; private set; }

        public HistoryItem(DateTime timeStamp, object value)
        {
            TimeStamp = timeStamp;
            Value = value;
        }
    }
}
