namespace BrideVik.App.Charting
{
    /// <summary>
    /// Contains getter/setter data of a series
    /// </summary>
    /// <typeparam name="T">Generic type</typeparam>
    public class SeriesData<T> where T : class
    {
        /// <summary>
        /// Series result type
        /// </summary>
        public SeriesResultType SeriesResultType { get; }

        /// <summary>
        /// Generic data object
        /// </summary>
        public T Data { get; }

        /// <summary>
        /// Indicates if the operation was succeeded.
        /// </summary>
        public bool IsSucceeded
        {
            get
            {
                return SeriesResultType == SeriesResultType.Succeeded;
            }
        }

        /// <summary>
        /// Constructor for operation that err
        /// </summary>
        /// <param name="resultType">Result type</param>
        public SeriesData(SeriesResultType resultType)
        {
            // Data stays null here, so this constructor yields a result without data whatever the
            // result type.
            SeriesResultType = resultType;
        }

        /// <summary>
        /// Concsructor of succeeded opearion
        /// </summary>
        /// <param name="data">Opeartion result data object</param>
        public SeriesData(T data)
        {
            // A data object always means Succeeded, even when the argument itself is null.
            Data = data;
            SeriesResultType = SeriesResultType.Succeeded;
        }
    }
}
