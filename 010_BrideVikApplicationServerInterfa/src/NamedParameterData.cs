/*
 * Name/value string pair used by several contracts here, shown in the debugger through ToString.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/BrideVik.ApplicationServer.Configuration.Interfaces")]
    [DebuggerDisplay("{ToString()}")]
    public class NamedParameterData
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }

        /// <summary>
        /// No separator follows the type name, and null parts become empty: Name Port with Value
        /// 502 gives NamedParameterDataPort=502.
        /// </summary>
        public override string ToString()
        {
            return nameof(NamedParameterData) + Name + "=" + Value;
        }
    }
}
