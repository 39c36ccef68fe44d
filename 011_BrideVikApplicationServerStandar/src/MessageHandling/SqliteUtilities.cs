using System;
using System.IO;
using BrideVik.ApplicationServer.Standard.Annotations;
using SQLite;
using NotNullAttribute = BrideVik.ApplicationServer.Standard.Annotations.NotNullAttribute;

namespace BrideVik.ApplicationServer.Standard.MessageHandling
{
  internal static class SqliteUtilities
  {
    #region Constants and fields

    public const string DatabaseFileExtension = "sqlite";
    public const string DatabaseFileNameSuffix = "Messages.sqlite";

    #endregion

    #region Methods

    /// <summary>
    /// Creates the parent directory and the Message table when they are missing. On any failure it
    /// traces the error and returns null instead of throwing, so callers must handle null.
    /// </summary>
    public static SQLiteConnection Open(
      string databasePath)
    {
      try
      {
        Directory.CreateDirectory(Path.GetDirectoryName(databasePath));

        var database = new SQLiteConnection(databasePath, true);
        var result = database.CreateTable<Message>(CreateFlags.None);
        // The database-added event is raised only when the table is newly created, which lets
        // readers refresh their file list when a new period file starts.
        if (result == CreateTableResult.Created)
        {
          DatabaseNotifier.Instance.InvokeDatabaseAdded();
        }

        return database;
      }
      catch (Exception error)
      {
        AppTracer.WriteLine(error);
        //via rethrow we loose potentially important info during tracing MessageSystem critical errors!
        //only do a rethrow if, for example, a user has resolved the error.
        return null;
      }
    }

    /// <summary>
    /// Escapes single quotes by replacing ' with ''.
    /// </summary>
    [NotNull]
    public static string GetQuotedString(string original)
    {
      // Null becomes an empty string, so the result is never null.
      return original != null ? original.Replace("'", "''") : "";
    }

    #endregion
  }
}
