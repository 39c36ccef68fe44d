/*
 * Request for the data tables of the listed data points, carrying the user token, local user name,
 * language id and a period-polling disable flag.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Runtime.Serialization;

    [DataContract]
    public class GetDataTablesRequest
    {
        [DataMember]
        public string UserToken { get; set; }

        [DataMember]
        public string LocalUserName { get; set; }

        [DataMember]
        public string LanguageId { get; set; }

        [DataMember]
        public DataTableDataPoint[] DataPoints { get; set; }

        [DataMember]
        public bool IsPeriodPollingDisabled { get; set; }
    }
}
