/*
 * Immutable result of one message read: the rows, a modification type and an optional last long
 * id.
 */
using System;
using System.Collections.Generic;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
  public class ReadMessagesResult
  {
    #region Properties

    public List<DataTableRowHolder> DataTableRows { get; }

    public EndPointDataTableModificationType ModificationType { get; }

    public long? LastLongId { get; }

    #endregion

    #region Constructors and destructors

    public ReadMessagesResult(
      [NotNull] List<DataTableRowHolder> dataTableRows,
      EndPointDataTableModificationType modificationType,
      long? lastLongId)
    {
      // The list is required and stored as given, so later changes to it are visible through this
      // property.
      this.DataTableRows = dataTableRows ?? throw new ArgumentNullException(nameof(dataTableRows));
      this.ModificationType = modificationType;
      this.LastLongId = lastLongId;
    }

    #endregion
  }
}
