using System.Linq;

namespace BrideVik.ImportExport
{
    // Derives from EnumEntry<ImportExportFormatType, ImportExportFormatTypeEntry> and adds the text id prefix

    public class ImportExportFormatTypeEntry : EnumEntry<ImportExportFormatType, ImportExportFormatTypeEntry>
    {
      
        /// <summary>
        /// Text ids for the format entries are built from this prefix, so changing it changes every
        /// looked-up entry text.
        /// </summary>
        public override string TextIdPrefix
        {
            get
            {
                return "SharedControls.Entries.";
            }
        }


    }


}
