using System;
using System.Net;

namespace BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.HttpNamespaceManager
{
    /// <summary>
    /// One http.sys SSL certificate binding ("netsh http show sslcert").
    /// </summary>
    public class SslCertificateInfo
    {
        public IPEndPoint IpPort { get; set; }

        public Guid AppId { get; set; }

        public byte[] Hash { get; set; }

        public string StoreName { get; set; }
    }
}
