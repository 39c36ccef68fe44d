/*
 * Cancels a CancellationTokenSource without letting the failure escape. Cancel(false) runs every
 * registered callback even if one throws, and any resulting exception, or one from a disposed
 * source, is only written to debug output.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace BrideVik.App
{
    public static class AppExtensions
    {
        public static void CancelCatchExceptions(this CancellationTokenSource source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            try
            {
                source.Cancel(false);
            }
            catch (Exception exception)
            {
                Debug.WriteLine("Cancel failed " + exception.Message);
            }
        }
    }
}
