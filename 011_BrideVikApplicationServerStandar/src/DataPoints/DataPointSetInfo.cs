/*
 * Pairs a datapoint description with the string value to write to it; SimpleValueDataPointWriter
 * groups and sends out these pairs.
 */
using System;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Standard.DataPoints
{
    public sealed class DataPointSetInfo
    {
        #region Public Constructors

        /// <summary>
        /// The info is required at construction, while the value may be null and is passed on
        /// unchanged.
        /// </summary>
        public DataPointSetInfo([NotNull] DataPointInfo dataPointInfo, string value)
        {
            DataPointInfo = dataPointInfo ?? throw new ArgumentNullException(nameof(dataPointInfo));
            Value = value;
        }

        #endregion Public Constructors

        #region Public Properties

        public DataPointInfo DataPointInfo { get; set; }

        public string Value { get; set; }

        #endregion Public Properties
    }
}
