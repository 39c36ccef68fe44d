using BrideVik.ApplicationServer.Interfaces;
using Newtonsoft.Json;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
    /// <summary>
    /// Text of the registration QR code that an operator device scans: the QrCodeData as JSON.
    /// </summary>
    public static class RegistrationQrCodeHelper
    {
        public static string CreateString(QrCodeData data)
        {
            return JsonConvert.SerializeObject(data);
        }
    }
}
