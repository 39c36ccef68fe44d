/*
 * Holds the target directory and the export culture shared by every CSV recorder built on it; the
 * culture starts as invariant and can be replaced at any time.
 */
using System.Globalization;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Standard.CsvFilesWriter;

namespace BrideVik.ApplicationServer.Standard.GlobalActions
{
    public sealed class CsvFilesDataPointRecordingContext
    {
        public const string CsvFilesFolderName = "CsvRecordings";

        public string CsvFilesDirectory { get; }

        /// <summary>
        /// Volatile, so a culture set on one thread is seen by recorders formatting rows on others.
        /// </summary>
        private volatile CultureInfo m_ExportCultureInfo;
        public CultureInfo CultureInfo => m_ExportCultureInfo;

        public void SetCultureType(CsvCultureType cultureType)
        {
            m_ExportCultureInfo = new CsvCultureInfo(cultureType).CultureInfo;
        }

        public CsvFilesDataPointRecordingContext([NotNull] string csvFilesDirectory)
        {
            CsvFilesDirectory = csvFilesDirectory;
            SetCultureType(CsvCultureType.Invariant);
        }
    }
}
