namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    /// <summary>
    /// Column indexes of a raw row of the message table, in the column order of <see cref="Message"/>
    /// (Id, TimeStamp, MessageId, MessageParameters, ...).
    /// </summary>
    public enum MessageTableSourceTableColumnIndexType
    {
        MessageTextParameters = 3
    }
}
