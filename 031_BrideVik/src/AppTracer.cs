/*
 * Static entry point for tracing. Caller-tagged error and exception text goes to
 * System.Diagnostics.Trace. Categorized user and multilingual entries go straight to the app's own
 * AppTraceListener. The listener is never created here: on a categorized write it is looked up by
 * name in Trace.Listeners and then cached, so such writes are dropped until
 * AppTraceListener.Create has registered it. Exceptions are rendered under the invariant culture,
 * so stored text does not depend on the thread's language.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace BrideVik
{
    /// <summary>
    /// Tool to write debug and user information into Trace and/or the app's own trace log
    /// </summary>
    public static class AppTracer
    {
        /// <summary>
        /// Stays null until a listener named traceLogListener is registered; while it is null,
        /// every categorized write repeats the lookup.
        /// </summary>
        private static AppTraceListener m_Listener;

        public static void WriteLine(string text, [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
        }

        /// <summary>
        /// Because of Conditional, calls to this method, including the evaluation of their
        /// arguments, are left out of builds where DEBUG is not defined.
        /// </summary>
        [Conditional("DEBUG")]
        public static void WriteLineDebug(string text, [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
        }

        public static void ErrorWriteLine(string text, [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            string caller = GetCaller(memberName, filePath, lineNumber);
            TraceWriteLine(caller + ": " + text);            
        }

        public static void WriteLine(Exception exception, [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            var stackTrace = GetExceptionAsEnglishString(exception);
            string caller = GetCaller(memberName, filePath, lineNumber);
            // The message is the exception's type name followed by its invariant-culture
            // ToString(), which carries the message and stack trace.
            string message = exception.GetType().Name + ": " + stackTrace;
            TraceWriteLine(caller + ": " + message);
        }

        /// <summary>
        /// Switches both the culture and the UI culture of the current thread to invariant only
        /// around ToString(), then restores the saved values. Resource-based exception text
        /// therefore comes out in its invariant form.
        /// </summary>
        public static string GetExceptionAsEnglishString(Exception exception)
        {
            // work around: exception.ToString() returns localized result - force using English (Unified drivers ...)
            var culture = Thread.CurrentThread.CurrentCulture;
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
            var stackTrace = exception.ToString();
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = uiCulture;
            return stackTrace;
        }

        private static string GetCaller(string memberName = "", string filePath = "", int lineNumber = 0)
        {
            string file = "";
            // Paths of two characters or fewer are treated as absent; a longer path is cut to its
            // file name, e.g. C:\src\Foo.cs becomes Foo.cs.
            if (filePath.Length > 2)
            {
                // SourceFilePath is full, unlike the __SOURCE_FILE__ preprocessor macro
                file = Path.GetFileName(filePath);
            }

            file = string.IsNullOrEmpty(file) ? "<missing>" : file;
            memberName = string.IsNullOrEmpty(memberName) ? "<missing>" : memberName;

            // Example: Foo.cs, Bar and 42 give "Foo.cs.Bar.42", and an empty part becomes
            // "<missing>". The line number is formatted invariantly.
            return file + "." + memberName + "." + lineNumber.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Does nothing while no AppTraceListener is registered; otherwise the listener assigns the
        /// next id and stores the entry stamped with the current time.
        /// </summary>
        public static void WriteLine(string text, int category, string group, string subGroup)
        {
            if (!EnsureListenerCreated())
            {
                return;
            }

            m_Listener.AddEntry(text, category, group, subGroup);
        }

        public static void UserWriteLine(string text, string group = null, string subGroup = null)
        {
            WriteLine(text, AppTraceCategoryId.User, group, subGroup);
        }

        /// <summary>
        /// The text id is stored unchanged as the entry text under the multilingual category.
        /// Exceptions from the listener or its storage are swallowed here and in the two siblings
        /// below.
        /// </summary>
        public static void WriteLineInformation(string textId, string group = null, string subGroup = null)
        {
            try
            {
                WriteLine(textId, AppTraceCategoryId.MultilingualInformation, group, subGroup);
            }
            catch
            {
                // Never throw
            }
        }

        public static void WriteLineCritical(string textId, string group = null, string subGroup = null)
        {
            try
            {
                WriteLine(textId, AppTraceCategoryId.MultilingualCritical, group, subGroup);
            }
            catch
            {
                // Never throw
            }
        }

        public static void WriteLineOperation(string textId, string group = null, string subGroup = null)
        {
            try
            {
                WriteLine(textId, AppTraceCategoryId.MultilingualOperation, group, subGroup);
            }
            catch
            {
                // Never throw
            }
        }

        private static bool EnsureListenerCreated()
        {
            if (m_Listener != null)
            {
                return true;
            }

            m_Listener = AppTraceListener.Instance;
            if (m_Listener == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reaches every listener registered with Trace, so once AppTraceListener exists the line
        /// is also stored there as a category 0 entry.
        /// </summary>
        private static void TraceWriteLine(string message)
        {
            Trace.WriteLine(message);
        }     
    }
}
