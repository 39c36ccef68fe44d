/*
 * Holds an inclusive UTC time range whose two ends are put in order, so FromUtc is never later
 * than ToUtc.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
  [DebuggerDisplay("{ToString()}")]
  internal class DateTimeFilter
  {
    #region Constructors and destructors

    public DateTimeFilter(
      DateTime fromUtc,
      DateTime toUtc)
    {
      // Example: from 10:00 and to 08:00 gives FromUtc 08:00 and ToUtc 10:00. Equal values take
      // the else branch with the same result.
      if (fromUtc < toUtc)
      {
        this.FromUtc = fromUtc;
        this.ToUtc = toUtc;
      }
      else
      {
        this.ToUtc = fromUtc;
        this.FromUtc = toUtc;
      }
    }

    #endregion

    #region Methods

    public override string ToString()
    {
      return
        "DateTimeFilter" +
        $": FromUtc={this.FromUtc.ToString(CultureInfo.InvariantCulture)}, ToUtc={this.ToUtc.ToString(CultureInfo.InvariantCulture)}";
    }

    #endregion

    #region Properties

    public DateTime FromUtc { get; }

    public DateTime ToUtc { get; }

    #endregion
  }
}
