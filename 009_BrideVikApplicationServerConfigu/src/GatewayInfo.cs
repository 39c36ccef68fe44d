using System.Text;

namespace BrideVik.ApplicationServer.Configuration.Interfaces
{
    /// <summary>
    /// Description information of a network communication gateway device
    /// </summary>
    public class GatewayInfo
    {
        /// <summary>
        /// Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// FriendlyName
        /// </summary>
        public string FriendlyName { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// External Public IP address
        /// </summary>
        public string ExternalIpAddress { get; set; }

        /// <summary>
        /// As string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Null properties append nothing, so an empty instance prints "IP = ; Devicename = ".
            // Description and Id are left out of the output.
            var toReturn = new StringBuilder();
            toReturn.Append("IP = ");
            toReturn.Append(this.ExternalIpAddress);
            toReturn.Append("; Devicename = ");
            toReturn.Append(this.FriendlyName);
            return toReturn.ToString();
        }
    }
}
