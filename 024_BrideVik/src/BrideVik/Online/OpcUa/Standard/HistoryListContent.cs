/*
 * Result of HistoryList.TakeLatestHistoryItems: the items, whether they are the whole buffer or
 * only additions, and the modification id to send back on the next read.
 */
namespace BrideVik.Online.OpcUa.Standard
{
    public class HistoryListContent
    {
        public HistoryListContentType ContentType { get; private set; }

        public HistoryItem[] Items { get; private set; }

        public string ModificationId { get; private set; }

        public HistoryListContent(HistoryListContentType contentType, string modificationId, HistoryItem[] items)
        {
            ContentType = contentType;
            Items = items;
            ModificationId = modificationId;
        }
    }
}
