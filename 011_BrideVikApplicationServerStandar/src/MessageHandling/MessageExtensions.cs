/*
 * Turns a stored Message into a display row of eight strings, starting with the composite long id
 * given by the caller. Numbers and the timestamp use the invariant culture, so output does not
 * depend on server locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
  internal static class MessageExtensions
  {
    #region Methods

    public static EndPointDataTableRow GetTableRowData(
      [NotNull] this Message message,
      long longId)
    {
      if (message == null) throw new ArgumentNullException("message");

      // Column order: long id, timestamp, message id, parameters, state name, acknowledged flag,
      // acknowledged by, context.
      var itemsList = new List<string>();
      itemsList.Add(longId.ToString(CultureInfo.InvariantCulture));
      itemsList.Add(message.TimeStamp.ToString(CultureInfo.InvariantCulture));
      itemsList.Add(message.MessageId.ToString(CultureInfo.InvariantCulture));
      itemsList.Add(message.MessageParameters);
      // The stored int is cast to MessageStateType; a value with no matching enum member prints as
      // its number.
      itemsList.Add(((MessageStateType)message.MessageState).ToString());
      itemsList.Add(message.IsAcknowledged.ToString(CultureInfo.InvariantCulture));
      itemsList.Add(message.AcknowledgedBy);
      itemsList.Add(message.Context);

      return new EndPointDataTableRow { Items = itemsList.ToArray() };
    }

    #endregion
  }
}
