using System;
using System.IO;
using BrideVik.ApplicationServer.Standard.Annotations;
using BrideVik.ApplicationServer.Interfaces;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
  /// <summary>
  /// Is also used for internal events.
  /// </summary>
  public sealed class SqliteArchiveContext
  {
    #region Constants

    /// <summary>
    /// Name of the subfolder that holds the .sqlite archive files.
    /// </summary>
    public const string MessageArchivesFolderName = "MessageArchives";

    #endregion


    #region Events

    /// <summary>
    /// For example before deletion of a file.
    /// </summary>
    public event EventHandler ForceReleaseConnectionsRequested;

    #endregion


    #region Properties

    public MessageArchive SystemArchive { get; }

    /// <summary>
    /// Copied from the system archive once, so it does not change for the lifetime of this context.
    /// </summary>
    public MessageArchiveFileInterval FileInterval { get; }

    /// <summary>
    /// Directory for .sqlite message archives.
    /// </summary>
    public string MessageArchivesDirectory { get; }

    /// <summary>
    /// Defines how many messages in maximum are returned on message archive requests.
    /// </summary>
    public int MaxReadRowsCount { get; }

    #endregion


    #region Constructors and destructors

    /// <summary>
    /// The max read count is not validated, so zero or a negative value is passed on to readers
    /// unchanged.
    /// </summary>
    public SqliteArchiveContext(
      [NotNull] string messageArchivesDirectory,
      int maxReadRowsCount,
      [NotNull] MessageArchive systemArchive)
    {
      if (systemArchive == null) throw new ArgumentNullException(nameof(systemArchive));

      this.SystemArchive = systemArchive;
      this.MessageArchivesDirectory = messageArchivesDirectory ?? throw new ArgumentNullException(nameof(messageArchivesDirectory));
      this.MaxReadRowsCount = maxReadRowsCount;
      this.FileInterval = systemArchive.FileInterval;
    }

    #endregion

    #region Methods

    public void ForceReleaseConnections()
    {
      // Subscribers should close their open connections, for example before a file is deleted.
      // Nothing happens when there are no subscribers.
      this.ForceReleaseConnectionsRequested?.Invoke(this, EventArgs.Empty);
    }

    #endregion
  }
}
