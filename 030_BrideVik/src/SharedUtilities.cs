using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BrideVik
{
    /// <summary>
    /// Small helpers shared by all parts: tick counts, collections, files, tasks and services.
    /// </summary>
    public static class SharedUtilities
    {
        /// <summary>
        /// Milliseconds of a monotonic clock; only differences between two calls are meaningful.
        /// </summary>
        public static long GetTickCount64()
        {
            return (long)(Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000.0));
        }

        /// <summary>
        /// True when the sequence is not null and holds at least one element.
        /// </summary>
        public static bool AnyAllowNull<T>(this IEnumerable<T> source)
        {
            return source != null && source.Any();
        }

        /// <summary>
        /// Cancels the source; a failure of a registered callback is only traced.
        /// </summary>
        public static void CancelCatchExceptions(this CancellationTokenSource source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            try
            {
                source.Cancel(false);
            }
            catch (Exception exception)
            {
                Debug.WriteLine("Cancel failed " + exception.Message);
            }
        }

        /// <summary>
        /// The object itself when it is a <typeparamref name="T"/>, else what it serves as an
        /// <see cref="IServiceProvider"/>, else null.
        /// </summary>
        public static T GetServiceOfObjectOrNull<T>(this object obj) where T : class
        {
            return obj as T ?? (obj as IServiceProvider)?.GetService(typeof(T)) as T;
        }

        /// <summary>
        /// Ends the wait when the token is cancelled, even if the task itself goes on. With
        /// <paramref name="suppressOperationCanceledException"/> the cancelled wait ends without an exception.
        /// </summary>
        public static async Task WithCancellation(this Task task, CancellationToken cancellationToken, bool suppressOperationCanceledException = false)
        {
            await WithCancellation(task.ContinueWith(t => { t.GetAwaiter().GetResult(); return true; }, TaskContinuationOptions.ExecuteSynchronously),
                cancellationToken, suppressOperationCanceledException).ConfigureAwait(false);
        }

        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken, bool suppressOperationCanceledException = false)
        {
            var cancelled = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(() => cancelled.TrySetResult(true)))
            {
                if (task != await Task.WhenAny(task, cancelled.Task).ConfigureAwait(false))
                {
                    if (suppressOperationCanceledException)
                        return default(T);
                    throw new OperationCanceledException(cancellationToken);
                }
            }
            return await task.ConfigureAwait(false);
        }

        /// <summary>
        /// Returns <paramref name="path"/> (plus extension) when no file or directory of that name
        /// exists, else the first free "path (n)" with n counting up from <paramref name="startNumber"/>.
        /// With <paramref name="tryWithoutNumberFirst"/> false, a number is always added.
        /// </summary>
        public static string GetUniquePathName(string path, string extension = null, int startNumber = 1, bool tryWithoutNumberFirst = true)
        {
            string suffix = string.IsNullOrEmpty(extension) ? string.Empty : "." + extension.TrimStart('.');
            string candidate = path + suffix;
            if (tryWithoutNumberFirst && !File.Exists(candidate) && !Directory.Exists(candidate))
                return candidate;

            for (int number = startNumber; ; number++)
            {
                candidate = path + " (" + number + ")" + suffix;
                if (!File.Exists(candidate) && !Directory.Exists(candidate))
                    return candidate;
            }
        }

        public static void CopyDirectory(string sourceDirectory, string targetDirectory)
        {
            Directory.CreateDirectory(targetDirectory);
            foreach (string file in Directory.GetFiles(sourceDirectory))
                File.Copy(file, Path.Combine(targetDirectory, Path.GetFileName(file)), true);
            foreach (string directory in Directory.GetDirectories(sourceDirectory))
                CopyDirectory(directory, Path.Combine(targetDirectory, Path.GetFileName(directory)));
        }

        public static void EnsureDirectoryOfFileCreated(string filePath)
        {
            string directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
        }

        /// <summary>
        /// Files whose extension is exactly <paramref name="extension"/> (case-insensitive);
        /// "*.rcp" alone would also match "x.rcpa" on Windows.
        /// </summary>
        public static string[] GetFilesWithExactExtension(string directory, string extension)
        {
            string wanted = "." + extension.TrimStart('.');
            return Directory.GetFiles(directory, "*" + wanted)
                .Where(f => string.Equals(Path.GetExtension(f), wanted, StringComparison.OrdinalIgnoreCase))
                .ToArray();
        }

        public static void WriteContentToFile(string content, string directory, string fileName)
        {
            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, fileName), content);
        }
    }
}
