#region Using Directives

using System.Diagnostics;

#endregion

namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
  /// <summary>
  /// Provides means to time.
  /// </summary>
  public sealed class DiagnosisStopWatch
  {
    #region C'tor

    /// <summary>
    /// Initializes a new instance of the <see cref="DiagnosisStopWatch" /> class.
    /// The stop watch is started automatically.
    /// </summary>
    public DiagnosisStopWatch()
    {
      m_Stopwatch = new Stopwatch();
      // Timing starts at construction; with no Stop or Reset exposed, elapsed time always counts
      // from when the object was created.
      m_Stopwatch.Start();
    }

    #endregion C'tor

    #region Methods

    /// <summary>
    /// Get the elapsed time.
    /// </summary>
    /// <returns>The <see cref="long" />.</returns>
    public long GetElapsedTimeInMilliseconds()
    {
      return m_Stopwatch.ElapsedMilliseconds;
    }

    #endregion Methods

    #region Non-public fields

    private readonly Stopwatch m_Stopwatch;

    #endregion Non-public fields
  }
}
