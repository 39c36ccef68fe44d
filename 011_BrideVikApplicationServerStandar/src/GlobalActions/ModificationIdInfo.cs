/*
 * Holds a fixed modification id together with a start index that, unlike the id, can be reassigned
 * after construction.
 */
namespace BrideVik.ApplicationServer.Standard.GlobalActions
{
    public class ModificationIdInfo
    {
        public int ModificationId { get; private set; }
        public int StartAddedIndex { get; set; }
        public ModificationIdInfo(int modificationId, int startAddedIndex)
        {
            ModificationId = modificationId;
            StartAddedIndex = startAddedIndex;
        }
    }
}
