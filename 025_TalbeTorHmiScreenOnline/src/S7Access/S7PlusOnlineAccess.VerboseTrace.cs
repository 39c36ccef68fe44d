/*
 * Verbose tracing stays off: the static flag is read once from a method returning false.
 */
namespace TalbeTor.HmiScreen.Online.S7Access
{
    public sealed partial class S7PlusOnlineAccess
    {
        private static readonly bool m_IsVerboseTraceActive = IsVerboseTraceEnabled();

        public static bool IsVerboseTraceEnabled()
        {
            return false;
        }
    }
}
