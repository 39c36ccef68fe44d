/*
 * Controls system error dialogs: a message template id, whether to show a dialog on errors, and a
 * repeat delay in minutes held as a double, so fractions such as 0.5 are possible.
 */
namespace BrideVik.ApplicationServer.Interfaces
{
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/BrideVik.ApplicationServer.Configuration.Interfaces")]
    public class SystemErrorMessageDisplayConfigurationData
    {
        [DataMember]
        public string SystemErrorMessageTemplateId { get; set; }

        [DataMember]
        public bool ShowDialogOnErrors { get; set; }

        [DataMember]
        public double ShowAgainAfterMinutes { get; set; }
    }
}
