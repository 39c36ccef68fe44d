/*
 * Creates an RSA root certificate that signs itself and a client certificate signed by that root,
 * both with BouncyCastle. It converts both to .NET X509Certificate2 objects whose private keys
 * live in machine key containers, and installs them into the LocalMachine Root and Personal
 * stores. Both certificates share one reference time, so their validity windows match; key size
 * and validity length come from the caller. On success the caller gets the info of both
 * certificates; a failed store add yields null. The result type wraps the two info objects and
 * rejects null for either.
 */
using System;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using BrideVik.ApplicationServer.Configuration.Interfaces;
using BrideVik.ApplicationServer.Standard.Annotations;

namespace BrideVik.ApplicationServer.Core.DomainLogic.CommunicationSetup.Certificate
{
    public static class CertificateCreator
    {
        #region public members
        /// <summary>
        /// The root is generated first because the client generation needs the root certificate and
        /// root key to sign. Null is returned if either store add fails, even when the other add
        /// succeeded.
        /// </summary>
        public static CreateCertificatesResult CreateAndAddCertificatesForHttps(string certificateGuid, int keyStrength, int maxValidInDays)
        {
            // Taken once so both certificates get the same NotBefore and NotAfter.
            DateTime referenceDateTime = DateTime.Now;

            string rootCertificateSubjectName = CertificateUtilities.GetFullRootCertificateSubjectName(certificateGuid);
            AsymmetricCipherKeyPair rootCertificateKeyPair = GenerateKeyPair(keyStrength);
            Org.BouncyCastle.X509.X509Certificate rootCertificate = GenerateRootCertificate(rootCertificateKeyPair, rootCertificateSubjectName, referenceDateTime, maxValidInDays);

            string clientCertificateSubjectName = CertificateUtilities.GetFullClientCertificateSubjectName(certificateGuid);
            AsymmetricCipherKeyPair clientCertificateKeyPair = GenerateKeyPair(keyStrength);
            Org.BouncyCastle.X509.X509Certificate clientCertificate = GenerateClientCertificate(clientCertificateKeyPair, rootCertificate, rootCertificateKeyPair, clientCertificateSubjectName, referenceDateTime, maxValidInDays);

            X509Certificate2 dotNetRootCertificate = ConvertToDotNetCertificateWithPrivateKey(rootCertificate, rootCertificateKeyPair.Private);
            X509Certificate2 dotNetClientCertificate = ConvertToDotNetCertificateWithPrivateKey(clientCertificate, clientCertificateKeyPair.Private);

            bool addRootCertResult = CertificateUtilities.AddCertToStore(dotNetRootCertificate, StoreName.Root, StoreLocation.LocalMachine);
            bool addClientCertResult = CertificateUtilities.AddCertToStore(dotNetClientCertificate, StoreName.My, StoreLocation.LocalMachine);

            if (!addRootCertResult || !addClientCertResult)
            {
                return null;
            }

            // Info is read before the .NET objects are disposed. If GetCertificateInfo returns
            // null after an exception, the result constructor throws ArgumentNullException.
            CertificateInfo rootCertificateInfo = CertificateUtilities.GetCertificateInfo(dotNetRootCertificate);
            CertificateInfo clientCertificateInfo = CertificateUtilities.GetCertificateInfo(dotNetClientCertificate);
            
            // Disposal here releases only these in-memory objects; the certificates were already
            // added to the stores.
            dotNetRootCertificate.Dispose();
            dotNetClientCertificate.Dispose();

            return new CreateCertificatesResult(rootCertificateInfo, clientCertificateInfo);
        }
        #endregion

        #region private members

        /// <summary>
        /// Subject and issuer are the same name and the certificate is signed with its own private
        /// key. The critical BasicConstraints extension with CA set to true lets it act as an
        /// issuer.
        /// </summary>
        private static Org.BouncyCastle.X509.X509Certificate GenerateRootCertificate(AsymmetricCipherKeyPair caKeyPair, string subjectName, DateTime referenceDate, int maxValidInDays)
        {
            X509V3CertificateGenerator certificateGenerator = new X509V3CertificateGenerator();

            // The serial number is the current tick count at generation time.
            certificateGenerator.SetSerialNumber(BigInteger.ValueOf(DateTime.Now.Ticks));
            certificateGenerator.SetSubjectDN(new X509Name("CN=" + subjectName));
            certificateGenerator.SetIssuerDN(new X509Name("CN=" + subjectName));

            // NotBefore is cut to midnight of the reference day while NotAfter keeps the time of
            // day. For example, a reference of 14:30 with 365 days gives a window from 00:00 that
            // day to 14:30 365 days later.
            certificateGenerator.SetNotBefore(referenceDate.Date);
            certificateGenerator.SetNotAfter(GetNotAfterDateTime(referenceDate, maxValidInDays));

            certificateGenerator.SetPublicKey(caKeyPair.Public);

            certificateGenerator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));

            ISignatureFactory signatureFactory = new Asn1SignatureFactory("SHA256WITHRSA", caKeyPair.Private);
            return  certificateGenerator.Generate(signatureFactory);
        }

        /// <summary>
        /// Adds whole days to the full reference time, time of day included.
        /// </summary>
        private static DateTime GetNotAfterDateTime(DateTime referenceDate, int maxValidInDays)
        {
            return referenceDate.AddDays(maxValidInDays);
        }

        /// <summary>
        /// The issuer DN is copied from the root subject. The authority key identifier is built
        /// from the root public key and the subject key identifier from the client key. Signing
        /// with the root private key ties the client to the root, and the critical BasicConstraints
        /// with CA false marks it as an end certificate.
        /// </summary>
        private static Org.BouncyCastle.X509.X509Certificate GenerateClientCertificate(AsymmetricCipherKeyPair clientKeyPair, Org.BouncyCastle.X509.X509Certificate caCertificate, AsymmetricCipherKeyPair caKeyPair, string clientSubjectName, DateTime referenceDateTime, int maxValidInDays)
        {
            X509V3CertificateGenerator certificateGenerator = new X509V3CertificateGenerator();

            certificateGenerator.SetSerialNumber(BigInteger.ValueOf(DateTime.Now.Ticks));
            certificateGenerator.SetSubjectDN(new X509Name("CN=" + clientSubjectName));
            certificateGenerator.SetIssuerDN(caCertificate.SubjectDN);

            certificateGenerator.SetNotBefore(referenceDateTime.Date);
            certificateGenerator.SetNotAfter(GetNotAfterDateTime(referenceDateTime, maxValidInDays));

            certificateGenerator.SetPublicKey(clientKeyPair.Public);

            certificateGenerator.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, new AuthorityKeyIdentifierStructure(caCertificate.GetPublicKey()));
            certificateGenerator.AddExtension(X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifierStructure(clientKeyPair.Public));
            certificateGenerator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(false));

            ISignatureFactory signatureFactory = new Asn1SignatureFactory("SHA256WITHRSA", caKeyPair.Private);
            return  certificateGenerator.Generate(signatureFactory);
        }

        /// <summary>
        /// Loads the DER bytes with no password into the machine key set, exportable and persisted.
        /// The private key is cast to RSA CRT parameters, so a non-RSA key throws here. It is
        /// copied through a CSP blob into a new machine-store container and attached to the
        /// certificate.
        /// </summary>
        private static X509Certificate2 ConvertToDotNetCertificateWithPrivateKey(Org.BouncyCastle.X509.X509Certificate bouncyCastleCert, AsymmetricKeyParameter privateKey)
        {
            X509Certificate2 dotnetCert = new X509Certificate2(bouncyCastleCert.GetEncoded(), (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

            RSACryptoServiceProvider rsaPrivateKey = (RSACryptoServiceProvider)DotNetUtilities.ToRSA((RsaPrivateCrtKeyParameters)privateKey);

            // SubjectDN prints as "CN=" followed by the name the generators set, so Substring(3)
            // drops that prefix. For example, "CN=X" gives the container name "X". Provider type 1
            // selects an RSA full provider.
            RSACryptoServiceProvider newPrivateKey = new RSACryptoServiceProvider(new CspParameters(1, "Microsoft Strong Cryptographic Provider", (bouncyCastleCert.SubjectDN).ToString().Substring(3), new CryptoKeySecurity(), null)
                                                                                  {Flags = CspProviderFlags.UseMachineKeyStore});
            
            //import the values from original key into new generated csp key
            newPrivateKey.ImportCspBlob(rsaPrivateKey.ExportCspBlob(true));
            
            // Attaching the key here means the certificate added to the store later carries its
            // private key.
            dotnetCert.PrivateKey = newPrivateKey;

            return dotnetCert;
        }

        /// <summary>
        /// keyStrength is the RSA modulus size in bits; the generator is seeded through the
        /// platform's cryptographic random source.
        /// </summary>
        private static AsymmetricCipherKeyPair GenerateKeyPair(int keyStrength)
        {
            IAsymmetricCipherKeyPairGenerator keyPairGenerator = GeneratorUtilities.GetKeyPairGenerator("RSA");
            keyPairGenerator.Init(new KeyGenerationParameters(new SecureRandom(new CryptoApiRandomGenerator()), keyStrength));
            return keyPairGenerator.GenerateKeyPair();
        }
        #endregion
    }

    public sealed class CreateCertificatesResult
    {
        public CertificateInfo RootCertificateInfo { get; }

        public CertificateInfo ClientCertificateInfo { get; }

        public CreateCertificatesResult([NotNull] CertificateInfo rootCertificateInfo, [NotNull] CertificateInfo clientCertificateInfo)
        {
            RootCertificateInfo = rootCertificateInfo ?? throw new ArgumentNullException(nameof(rootCertificateInfo));
            ClientCertificateInfo = clientCertificateInfo ?? throw new ArgumentNullException(nameof(clientCertificateInfo));
        }
    }
}
