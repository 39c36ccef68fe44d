/*
 * Pairs a database period id with its file path. A null path is rejected with
 * ArgumentNullException, while the id is taken as given.
 */
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.Shared;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
    internal class DatabaseInfo
    {
        #region Constructors

        public DatabaseInfo(FileTimePeriod id, [NotNull] string filePath)
        {
            Id = id;

            if (filePath == null)
            {
                throw new System.ArgumentNullException(nameof(filePath));
            }

            FilePath = filePath;
        }

        #endregion

        #region Public attributes

        public FileTimePeriod Id { get; }


        public string FilePath { get; }

        #endregion
    }
}
