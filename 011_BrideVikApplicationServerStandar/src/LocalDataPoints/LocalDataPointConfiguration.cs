/*
 * Holds configuration for local data points: the directory where their files live, some name
 * constants, and a wrapper that pairs a stored row with an IsAdded flag.
 */
namespace BrideVik.ApplicationServer.Standard.LocalDataPoints
{
  using System;

  using BrideVik.ApplicationServer.Standard.Annotations;

  public class LocalDataPointContext
  {
    public const string ServerLocalDataPointsDirectoryName = "ServerLocalDataPoints";
    public const string AppLocalDataPointsDirectoryName = "AppLocalDataPoints";
    public const string LocalDataPointsFileName = "LocalDataPoints";
    public const string DatabaseFileExtension = "sqlite";

    [NotNull]
    public string LocalDataPointsDirectory { get; }

    public LocalDataPointContext([NotNull] string localDataPointsDirectory)
    {
      // A null directory throws at construction, so LocalDataPointsDirectory is never null.
      this.LocalDataPointsDirectory = localDataPointsDirectory ?? throw new ArgumentNullException(nameof(localDataPointsDirectory));
    }
  }

  /// <summary>
  /// IsAdded can change after construction, while the wrapped LocalDataPoint reference stays fixed
  /// and non-null.
  /// </summary>
  public sealed class LocalDataPointPersistenceInfo
  {
    public bool IsAdded { get; set; }

    [NotNull]
    public LocalDataPoint LocalDataPoint { get; }

    public LocalDataPointPersistenceInfo(bool isAdded, [NotNull] LocalDataPoint localDataPoint)
    {
      this.IsAdded = isAdded;
      this.LocalDataPoint = localDataPoint ?? throw new ArgumentNullException(nameof(localDataPoint));
    }
  }
}
