/*
 * Serves local data point values according to their persistence type. Retentive points are read
 * and written through a SQLite-backed storage, and all other points live in an in-memory
 * dictionary. Reads and writes both take the data point name plus its LocalDataPointInfo. Every
 * SetValue raises ValueChanged afterwards. Disposing the cache disposes the storage, including one
 * the caller passed in.
 */
namespace BrideVik.ApplicationServer.Standard.LocalDataPoints
{
  using System;
  using System.Collections.Generic;

  using BrideVik.ApplicationServer.Interfaces;

  using BrideVik.ApplicationServer.Standard.Annotations;

  public sealed class LocalDataPointCache : IDisposable
  {
    [NotNull]
    private readonly LocalDataPointPersistenceStorage m_Storage;

    /// <summary>
    /// Holds values of non-retentive points only. It is guarded by locking on itself, and its
    /// contents are lost when the cache goes away.
    /// </summary>
    [NotNull]
    private readonly Dictionary<string, string> m_NonPersistentCache = new Dictionary<string, string>();

    public event EventHandler ValueChanged;

    public LocalDataPointCache([NotNull] LocalDataPointContext context)
    {
      if (context == null)
      {
        throw new ArgumentNullException(nameof(context));
      }

      m_Storage = new LocalDataPointPersistenceStorage(context);
    }

    public LocalDataPointCache([NotNull] LocalDataPointPersistenceStorage localDataPointStorage)
    {
      if (localDataPointStorage == null)
      {
        throw new ArgumentNullException(nameof(localDataPointStorage));
      }

      m_Storage = localDataPointStorage;
    }

    public void Dispose()
    {
      m_Storage.Dispose();
    }

    public StatusValue GetValue([NotNull] string dataPointName, [NotNull] LocalDataPointInfo localDataPointInfo)
    {
      if (dataPointName == null)
      {
        throw new ArgumentNullException(nameof(dataPointName));
      }

      if (localDataPointInfo == null)
      {
        throw new ArgumentNullException(nameof(localDataPointInfo));
      }

      // Retentive points bypass the dictionary and its lock entirely, and the storage answers
      // directly.
      if (localDataPointInfo.PersistenceType == LocalDataPointPersistenceType.RetentiveInSqlLiteDatabase)
      {
        return m_Storage.GetValue(dataPointName, localDataPointInfo);
      }

      lock (m_NonPersistentCache)
      {
        if (m_NonPersistentCache.TryGetValue(dataPointName, out var value))
        {
          return new StatusValue { Value = value, AccessState = AccessState.Succeeded };
        }

        // The first read of an unknown non-retentive point seeds the dictionary with InitValue.
        // Later reads return that value until SetValue replaces it.
        m_NonPersistentCache.Add(dataPointName, localDataPointInfo.InitValue);
        return new StatusValue { Value = localDataPointInfo.InitValue, AccessState = AccessState.Succeeded };
      }
    }

    public void SetValue([NotNull] string dataPointName, [NotNull] LocalDataPointInfo localDataPointInfo, string newValue)
    {
      if (dataPointName == null)
      {
        throw new ArgumentNullException(nameof(dataPointName));
      }

      if (localDataPointInfo == null)
      {
        throw new ArgumentNullException(nameof(localDataPointInfo));
      }

      try
      {
        if (localDataPointInfo.PersistenceType == LocalDataPointPersistenceType.RetentiveInSqlLiteDatabase)
        {
          m_Storage.SetValue(dataPointName, newValue);
          return;
        }

        lock (m_NonPersistentCache)
        {
          // The indexer adds or overwrites, so setting a point that was never read does not throw.
          m_NonPersistentCache[dataPointName] = newValue;
        }
      }
      finally
      {
        // Raised in finally, so listeners are notified even when the storage write throws. It runs
        // outside the lock and carries no point name.
        this.ValueChanged?.Invoke(this, EventArgs.Empty);
      }
    }
  }
}
