using System;
using System.Runtime.Serialization;

namespace BrideVik.EndPointAccessAdapter.Interfaces
{
    /// <summary>
    /// Represents a data table as used by the application. For easy serialization via WCF (hence the
    /// odd data structure) </summary>
    [Serializable]
    [DataContract]
    public class EndPointDataTable
    {
        /// <summary>
        /// Table rows and columns </summary>
        [DataMember]
        public EndPointDataTableRow[] Rows
        {
            // One entry per row; each row carries its cells as a plain string array, so the whole
            // table serializes as nested arrays.
            get;
            set;
        }
    }
}
