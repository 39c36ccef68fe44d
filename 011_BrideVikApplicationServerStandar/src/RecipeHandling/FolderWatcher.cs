/*
 * Watches one directory, optionally with its subdirectories, creating it first if it is missing,
 * and funnels create, change, delete and rename notifications into one Changed event while passing
 * watcher failures on through Error. Events come from the underlying FileSystemWatcher's threads,
 * so handlers must cope with concurrent calls.
 */
using System;
using System.IO;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.RecipeHandling
{
    public sealed class FolderWatcher : IDisposable
    {
        #region Constructor

        public FolderWatcher([NotNull] string path, bool includeSubdirectories)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            WatchingDirectory = path;

            // FileSystemWatcher rejects a Path that does not exist, so the directory (and any
            // missing parents) is created first.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            m_Watcher = new FileSystemWatcher()
            {
                Path = path,
                NotifyFilter = NotifyFilters.DirectoryName | NotifyFilters.FileName | NotifyFilters.LastWrite,
                IncludeSubdirectories = includeSubdirectories
            };

            m_Watcher.Changed += OnChanged;
            m_Watcher.Created += OnChanged;
            m_Watcher.Deleted += OnChanged;
            m_Watcher.Renamed += OnRenamed;
            m_Watcher.Error += OnError;

            // Raising is enabled only after all handlers are attached, so no early event is lost
            // to a missing handler.
            m_Watcher.EnableRaisingEvents = true;
        }

        #endregion




        #region Public Methods

        /// <summary>
        /// Detaches the handlers before disposing, so nothing is forwarded once Dispose has begun.
        /// </summary>
        public void Dispose()
        {
            if (m_Watcher != null)
            {
                m_Watcher.Changed -= OnChanged;
                m_Watcher.Created -= OnChanged;
                m_Watcher.Deleted -= OnChanged;
                m_Watcher.Renamed -= OnRenamed;
                m_Watcher.Error -= OnError;

                m_Watcher.Dispose();
            }
        }

        #endregion




        #region Private Methods

        private void OnChanged(object source, FileSystemEventArgs e)
        {
            Changed?.Invoke(this, e);
        }

        private void OnRenamed(object source, RenamedEventArgs e)
        {
            // Rebuilds the arguments with the watched directory and the new name, so subscribers
            // see the new path as FullPath and the old name is not passed on.
            Changed?.Invoke(this, new FileSystemEventArgs(WatcherChangeTypes.Renamed, WatchingDirectory, e.Name));
        }

        private void OnError(object source, ErrorEventArgs e)
        {
            Error?.Invoke(this, e);
        }

        #endregion




        #region Events and Delegates

        public delegate void FolderChangedEventHandler(object sender, FileSystemEventArgs e);

        public event FolderChangedEventHandler Changed;

        /// <summary>
        /// Carries the watcher's error arguments unchanged.
        /// </summary>
        public event EventHandler<ErrorEventArgs> Error;

        #endregion




        #region Constants, Readonly, Variables

        private readonly FileSystemWatcher m_Watcher;

        #endregion




        #region Properties

        public string WatchingDirectory { get; }

        #endregion
    }
}
