using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces
{
    /// <summary>
    /// Represents a data table row as used by the application. For easy serialization via WCF (hence the
    /// odd data structure) </summary>
    [Serializable]
    [DataContract]
    public class EndPointDataTableRow
    {
        /// <summary>
        /// Cells of the row </summary>
        [DataMember]
        public String[] Items
        {
            // Cell values are strings regardless of the column's underlying type.
            get;
            set;
        }
    }
}
