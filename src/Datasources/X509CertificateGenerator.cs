using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;

namespace ELREVIA.OpcUaClientEditor.Datasources
{
    /// <summary>
    /// Creates the self-signed client certificate: RSA 2048, the key usages and the client
    /// authentication usage X509CertificateHelper requires, and ApplicationUri as subject
    /// alternative name. BouncyCastle builds it because Mono has no CertificateRequest.
    /// </summary>
    internal static class X509CertificateGenerator
    {
        const int KEY_SIZE = 2048;
        const int VALIDITY_YEARS = 5;
        const string SIGNATURE_ALGORITHM = "SHA256WITHRSA";

        /// <summary>
        /// Fixed for this client on this machine, so every certificate created here names the same
        /// application.
        /// </summary>
        internal static string ApplicationUri => "urn:" + Dns.GetHostName() + ":ELREVIA:OpcUaClient";

        internal static string Subject => "CN=ELREVIA OPC UA Client, DC=" + Dns.GetHostName();

        internal static string DefaultFilename => "OpcUaClient";

        internal static string CertificateFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ELREVIA", "OpcUaClient", "Certificates");

        internal static string GetFilePath(string stFilename)
        {
            return Path.Combine(CertificateFolder, stFilename + ".pfx");
        }

        /// <summary>
        /// Writes the certificate with its private key to the password protected .pfx file, adds it
        /// to CurrentUser\My and returns it as stored there.
        /// </summary>
        internal static X509Certificate2 CreateCertificate(string stSubject, string stPassword, string stFilename)
        {
            var random = new SecureRandom();

            var keyPairGenerator = new RsaKeyPairGenerator();
            keyPairGenerator.Init(new KeyGenerationParameters(random, KEY_SIZE));
            AsymmetricCipherKeyPair keyPair = keyPairGenerator.GenerateKeyPair();

            var name = new X509Name(stSubject);
            var certificateGenerator = new X509V3CertificateGenerator();
            certificateGenerator.SetSerialNumber(BigIntegers.CreateRandomInRange(BigInteger.One, BigInteger.ValueOf(long.MaxValue), random));
            certificateGenerator.SetIssuerDN(name);
            certificateGenerator.SetSubjectDN(name);
            certificateGenerator.SetNotBefore(DateTime.UtcNow.Date);
            certificateGenerator.SetNotAfter(DateTime.UtcNow.Date.AddYears(VALIDITY_YEARS));
            certificateGenerator.SetPublicKey(keyPair.Public);
            certificateGenerator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(false));
            certificateGenerator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(
                KeyUsage.DigitalSignature | KeyUsage.NonRepudiation | KeyUsage.KeyEncipherment | KeyUsage.DataEncipherment));
            certificateGenerator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.id_kp_clientAuth));
            certificateGenerator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(
                new GeneralName(GeneralName.UniformResourceIdentifier, ApplicationUri)));
            Org.BouncyCastle.X509.X509Certificate certificate = certificateGenerator.Generate(
                new Asn1SignatureFactory(SIGNATURE_ALGORITHM, keyPair.Private, random));

            string stFilePath = GetFilePath(stFilename);
            Directory.CreateDirectory(CertificateFolder);
            var pkcs12Store = new Pkcs12StoreBuilder().Build();
            var certificateEntry = new X509CertificateEntry(certificate);
            pkcs12Store.SetKeyEntry(stFilename, new AsymmetricKeyEntry(keyPair.Private), new[] { certificateEntry });
            using (var stream = File.Create(stFilePath))
            {
                pkcs12Store.Save(stream, stPassword.ToCharArray(), random);
            }

            // PersistKeySet keeps the private key with the certificate once it is in the store.
            var storedCertificate = new X509Certificate2(stFilePath, stPassword,
                X509KeyStorageFlags.UserKeySet | X509KeyStorageFlags.PersistKeySet);
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(storedCertificate);
            }

            return storedCertificate;
        }
    }
}
