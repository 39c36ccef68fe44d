/*
 * Enumeration entry for ImportExportStorageType whose display texts use the
 * "SharedControls.Entries." text id prefix.
 */
namespace BrideVik.ImportExport
{
    public class ImportExportStorageTypeEntry : EnumEntry<ImportExportStorageType, ImportExportStorageTypeEntry>
    {
        public override string TextIdPrefix
        {
            get
            {
                return "SharedControls.Entries.";
            }
        }

    }




}
