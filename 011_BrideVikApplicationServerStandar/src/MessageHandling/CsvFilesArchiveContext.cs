/*
 * Holds the settings shared by the CSV archive writers: the target directory, the configured
 * archives, a display-text provider, and the culture used for export. The culture and language are
 * kept in volatile fields, so SetCultureType and SetLanguageId can swap them while the writer loop
 * reads CultureInfo for each row. The shorter constructor uses the invariant CSV culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BrideVik.ApplicationServer.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.CsvFilesWriter;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    public sealed class CsvFilesArchiveContext
    {
        #region Public Fields

        public const string CsvFilesFolderName = "CsvFiles";

        #endregion Public Fields

        #region Private Fields

        /// <summary>
        /// The field is replaced as a whole object reference, so readers on the writer thread see
        /// either the old culture or the new one.
        /// </summary>
        private volatile CultureInfo m_ExportCultureInfo;

        private volatile string m_LanguageId;

        #endregion Private Fields

        #region Public Properties

        public IEnumerable<MessageArchive> CsvFileArchives { get; }

        public string CsvFilesDirectory { get; }

        internal MessageDisplayTextProvider DisplayProvider { get; }

        public CultureInfo CultureInfo
        {
            get
            {
                return m_ExportCultureInfo;
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Only rows and headers built after this call use the new culture's list separator and
        /// formatting.
        /// </summary>
        public void SetCultureType(CsvCultureType cultureType)
        {
            m_ExportCultureInfo = new CsvCultureInfo(cultureType).CultureInfo;
        }

        /// <summary>
        /// The language is passed on to DisplayProvider, which produces both the header texts and
        /// the formatted column values.
        /// </summary>
        public void SetLanguageId(string languageId)
        {
            m_LanguageId = languageId;

            DisplayProvider.SetLanguageId(m_LanguageId);
        }

        #endregion Public Methods

        #region Public Constructors

        /// <summary>
        /// Delegates with CsvCultureType.Invariant. The textService null check here runs only after
        /// the chained constructor has finished.
        /// </summary>
        public CsvFilesArchiveContext(
            [NotNull] string csvFilesDirectory,
            IEnumerable<MessageArchive> csvFileArchives,
            string languageId,
            [NotNull] PresentationData presentationData,
            [NotNull] ITextService textService)
            : this(csvFilesDirectory, csvFileArchives, languageId, presentationData, CsvCultureType.Invariant, textService)
        {
            if (textService == null)
            {
                throw new ArgumentNullException(nameof(textService));
            }
        }

        public CsvFilesArchiveContext(
            [NotNull] string csvFilesDirectory,
            IEnumerable<MessageArchive> csvFileArchives,
            string languageId,
            [NotNull] PresentationData presentationData,
            CsvCultureType cultureType,
            ITextService textService)
        {
            if (presentationData == null)
            {
                throw new ArgumentNullException(nameof(presentationData));
            }

            // The directory is required. A null archive list becomes an empty list, so
            // CsvFileArchives is never null after construction.
            CsvFilesDirectory = csvFilesDirectory == null ? throw new ArgumentNullException(nameof(csvFilesDirectory)) : csvFilesDirectory;
            CsvFileArchives = csvFileArchives == null ? new List<MessageArchive>() : csvFileArchives;
            DisplayProvider = new MessageDisplayTextProvider(languageId, presentationData, textService);

            m_LanguageId = languageId;
            m_ExportCultureInfo = new CsvCultureInfo(cultureType).CultureInfo;
        }

        #endregion Public Constructors
    }
}
