/*
 * Records a label and a start time for timing a block. The label is the calling member's name,
 * filled in by the compiler, plus an optional description in parentheses.
 */
using System;
using System.Runtime.CompilerServices;

namespace BrideVik.App
{
    public sealed class PerformanceTracer : IDisposable
    {
        private readonly long m_StartTick;
        private readonly string m_Text;

        public PerformanceTracer(string description, [CallerMemberName] string methodName = null)
        {
            if (methodName == null)
            {
                methodName = "<unknown>";
            }

            m_Text = methodName;
            if (!string.IsNullOrEmpty(description))
            {
                m_Text = m_Text + " (" + description + ")";
            }

            m_StartTick = GetTickCount64();
        }

        public void Dispose()
        { }

        /// <summary>
        /// Milliseconds since DateTime.MinValue in UTC; only differences between two calls are
        /// meaningful.
        /// </summary>
        public static long GetTickCount64()
        {
            return (long)(DateTime.UtcNow - DateTime.MinValue).TotalMilliseconds;
        }
    }
}
