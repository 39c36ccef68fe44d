/*
 * Names the integer trace categories and works out whether a category is multilingual and which
 * severity it has.
 */
namespace BrideVik
{
    public static class AppTraceCategoryId
    {
        public const int Debug = 0;
        public const int User = 1;
        public const int MultilingualInformation = 2;
        public const int MultilingualOperation = 3;
        public const int MultilingualCritical = 4;

        public static bool IsMultilingual(int id)
        {
            // Ids 2 and up count as multilingual, including unknown higher ones.
            return id >= MultilingualInformation;
        }

        public static AppTraceSeverity GetAppTraceSeverity(int id)
        {
            // Only 3 and 4 map to Operation and Critical; every other id, 0 and 1 included,
            // becomes Information.
            return id == MultilingualOperation
                       ? AppTraceSeverity.Operation
                       : (id == MultilingualCritical ? AppTraceSeverity.Critical : AppTraceSeverity.Information);
        }
    }
}
