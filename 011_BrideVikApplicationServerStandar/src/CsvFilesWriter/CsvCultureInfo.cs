/*
 * Picks the culture used to format CSV content from a culture type. Invariant gives the invariant
 * culture, and any other value gives the current culture as it is at construction, so later
 * culture changes on the thread do not affect an existing instance.
 */
namespace BrideVik.ApplicationServer.Standard.CsvFilesWriter
{
    using System.Globalization;

    public sealed class CsvCultureInfo
    {
        #region Private Fields

        private readonly CsvCultureType m_CultureType;

        #endregion
        
        #region Constructors

        public CsvCultureInfo(CsvCultureType cultureType)
        {
            m_CultureType = cultureType;

            if (cultureType == CsvCultureType.Invariant)
            {
                CultureInfo = CultureInfo.InvariantCulture;
            }
            else
            {
                CultureInfo = CultureInfo.CurrentCulture;
            }
        }
        
        #endregion

        #region Public Properties

        /// <summary>
        /// The assigned <see cref="CultureInfo"/> used for reading or writing the Csv-File.
        /// </summary>
        public CultureInfo CultureInfo
        {
            get;
        }

        #endregion
    }
}
