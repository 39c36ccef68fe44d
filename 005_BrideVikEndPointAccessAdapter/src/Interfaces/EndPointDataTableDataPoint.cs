using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces
{
    /// <summary>
    /// Data point that is represented by a table. The amount and format of value parameters are dependent
    /// on the specific data point. E.g. may filter, sort or ordering be requested through those
    /// parameters </summary>
    [Serializable]
    [DataContract]
    [DebuggerDisplay("{ToString()}")]
    public class EndPointDataTableDataPoint
    {
        /// <summary>
        /// CR 1225593 </summary>
        /// <returns>Summarizing string</returns>
        public override String ToString()
        {
            // The format string holds only the fields; the class name is prefixed separately in
            // the return statement.
            const String p_DebugFormat = ": DataPointAddress={0}, LastModificationId={1}, HasParameters={2}";
            // HasParameters is false when Parameters is null as well as when it is empty, so this
            // never throws for a point without parameters.
            return "EndPointDataTableDataPoint" + String.Format(p_DebugFormat, 
                                                                DataPointAddress, 
                                                                LastModificationId, 
                                                                Parameters != null && Parameters.Any());
        }

        /// <summary>
        /// Logical name of the data point </summary>
        [DataMember]
        public String DataPointAddress
        {
            // Used to address the point; it is the same logical name as on generic data points.
            get;
            set;
        }

        /// <summary>
        /// Value parameters are specific for the data point </summary>
        [DataMember]
        public NamedValueParameter[] Parameters
        {
            // May be null; the number and meaning of entries depend on the data point, for example
            // filter or sort requests.
            get;
            set;
        }

        /// <summary>
        /// Application has to remember the last readed modification id, so that it can re-read only
        /// delta-table </summary>
        [DataMember]
        public String LastModificationId
        {
            // Null or empty asks for the whole table. Otherwise this is the ModificationId from
            // the previous result, and the store compares it to decide whether to return a delta.
            get;
            set;
        }
    }
}
