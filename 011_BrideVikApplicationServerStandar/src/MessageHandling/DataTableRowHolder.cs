/*
 * Pairs a unique row id with its table row; ArchivedLatestMessagesCache compares and orders rows
 * by this Id.
 */
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    public sealed class DataTableRowHolder
    {
        #region Public attributes

        public long Id { get; }


        public EndPointDataTableRow Row { get; }

        #endregion

        #region Constructors

        public DataTableRowHolder(long id, EndPointDataTableRow row)
        {
            Id = id;
            Row = row;
        }

        #endregion
    }
}
