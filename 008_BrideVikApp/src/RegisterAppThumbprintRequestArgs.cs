/*
 * Immutable event data carrying a certificate thumbprint for an application registration request.
 */
using System;

namespace BrideVik.App
{
    public class RegisterAppThumbprintRequestArgs : EventArgs
    {
        public string CertificateThumbprint { get; }

        public RegisterAppThumbprintRequestArgs(string newCertificateThumbprint)
        {
            CertificateThumbprint = newCertificateThumbprint;
        }
    }
}
