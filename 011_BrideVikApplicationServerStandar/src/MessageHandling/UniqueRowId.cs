/*
 * Packs a year, month and row id into one long; a null year gives 0.
 */
namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
  internal static class UniqueRowId
  {
    #region Properties

    public static long GetLongId(long? year, long? month, int rowId)
    {
      // Example: year 2024, month 3, row 5 gives ((2024 << 16) + 3) << 16, plus 5.
      return !year.HasValue ? 0 : ((year.Value << 16) + month.GetValueOrDefault() << 16) + rowId;
    }

    #endregion
  }
}
