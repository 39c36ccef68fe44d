/*
 * Pairs a currency id with a display name; both are set only through the constructor and are
 * read-only outside the class.
 */
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace BrideVik.Web.Interfaces
{
    public class WebCurrencyDescription
    {
        public string Id { get; private set; }
        public string DisplayName { get; private set; }

        public WebCurrencyDescription(string id, string displayName)
        {
            this.Id = id;
            this.DisplayName = displayName;
        }
    }
}
