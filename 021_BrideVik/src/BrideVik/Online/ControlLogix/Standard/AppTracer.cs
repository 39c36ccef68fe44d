/*
 * Writes diagnostic lines through System.Diagnostics.Trace. Each line is prefixed with the calling
 * file name, member and line number, which the compiler fills in through the caller-info
 * attributes on the public WriteLine overloads. Both overloads build that prefix with GetCaller
 * and pass the joined text to TraceWriteLine. The exception overload first renders the exception
 * under the invariant culture, so its text does not follow the user's language settings.
 */
#region Using statements

using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

#endregion Using statements

namespace BrideVik.Online.ControlLogix.Standard
{
    public static class AppTracer
    {
        private static string GetCaller(string memberName = "", string filePath = "", int lineNumber = 0)
        {
            string classFileName = "";
            if (filePath.Length > 2)
            {
                classFileName = Path.GetFileName(filePath);
            }
            classFileName = String.IsNullOrEmpty(classFileName) ? "<missing>" : classFileName;
            memberName = String.IsNullOrEmpty(memberName) ? "<missing>" : memberName;
            string lineInFile = lineNumber.ToString(CultureInfo.InvariantCulture);

            return classFileName + "." + memberName + "." + lineInFile;
        }

        private static void TraceWriteLine(string message)
        {
            Trace.WriteLine(message);
        }

        public static void WriteLine(string text, [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            string caller = GetCaller(memberName, filePath, lineNumber);
            TraceWriteLine(caller + ": " + text);
        }

        /// <summary>
        /// The output is the exception type name followed by the full ToString text, which includes
        /// the message and the stack trace.
        /// </summary>
        public static void WriteLine(Exception exception, [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            string exMessage = GetExceptionAsEnglishString(exception);

            string caller = GetCaller(memberName, filePath, lineNumber);

            string exText = exception.GetType().Name + ": " + exMessage;
            TraceWriteLine(caller + ": " + exText);
        }

        public static string GetExceptionAsEnglishString(Exception exception)
        {
            // Both cultures are saved, then set to invariant on the current thread only, so that
            // ToString looks up resource strings for the neutral culture. They are put back before
            // the string is returned.
            CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;
            CultureInfo curretnUiCulture = Thread.CurrentThread.CurrentUICulture;

            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;

            var aStr = exception.ToString();

            Thread.CurrentThread.CurrentCulture = currentCulture;
            Thread.CurrentThread.CurrentUICulture = curretnUiCulture;

            return aStr;
        }

    }
}
