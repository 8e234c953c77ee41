// Stand-in for the OPC UA client stack (Opc.Ua): replaces the application and security configuration types
// (ApplicationConfiguration, SecurityConfiguration, CertificateIdentifier, CertificateValidator).
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Opc.Ua
{
    public enum ApplicationType
    {
        Server = 0,
        Client = 1,
        ClientAndServer = 2,
        DiscoveryServer = 3
    }

    public class ApplicationConfiguration
    {
        public string ApplicationName { get; set; }

        public string ApplicationUri { get; set; }

        public string ProductUri { get; set; }

        public ApplicationType ApplicationType { get; set; }

        public ClientConfiguration ClientConfiguration { get; set; }

        public SecurityConfiguration SecurityConfiguration { get; set; }

        public CertificateValidator CertificateValidator { get; set; } = new CertificateValidator();
    }

    public class ClientConfiguration
    {
    }

    public class SecurityConfiguration
    {
        public CertificateIdentifier ApplicationCertificate { get; set; }

        public bool AutoAcceptUntrustedCertificates { get; set; }
    }

    public static class CertificateStoreType
    {
        public const string X509Store = "X509Store";
    }

    public class CertificateIdentifier
    {
        public byte[] RawData { get; set; }

        public string StoreType { get; set; }

        public string Thumbprint { get; set; }

        /// <summary>
        /// A store location and name such as @"CurrentUser\My".
        /// </summary>
        public string StorePath { get; set; }

        public string SubjectName { get; set; }

        /// <summary>
        /// Made from RawData when set, else looked up by Thumbprint in the store named by StorePath; null if not found.
        /// </summary>
        public X509Certificate2 Certificate
        {
            get
            {
                if (RawData != null)
                {
                    return new X509Certificate2(RawData);
                }

                if (string.IsNullOrEmpty(Thumbprint) || string.IsNullOrEmpty(StorePath))
                {
                    return null;
                }

                string[] path = StorePath.Split('\\');
                var store = new X509Store(path[1], (StoreLocation)Enum.Parse(typeof(StoreLocation), path[0], true));
                store.Open(OpenFlags.ReadOnly);
                try
                {
                    X509Certificate2Collection found = store.Certificates.Find(X509FindType.FindByThumbprint, Thumbprint, false);
                    return found.Count > 0 ? found[0] : null;
                }
                finally
                {
                    store.Close();
                }
            }
        }
    }

    public delegate void CertificateValidationEventHandler(CertificateValidator sender, CertificateValidationEventArgs e);

    public class CertificateValidationEventArgs : EventArgs
    {
        internal CertificateValidationEventArgs(ServiceResult error)
        {
            Error = error;
        }

        public ServiceResult Error { get; }

        public bool Accept { get; set; }
    }

    /// <summary>
    /// Validates the server certificate when a secure session is created. The stand-in trusts no certificate by
    /// itself: one outside its validity period fails with BadCertificateTimeInvalid, any other with
    /// BadCertificateUntrusted, which AutoAcceptUntrustedCertificates accepts. The handlers decide the rest.
    /// </summary>
    public class CertificateValidator
    {
        private bool _autoAccept;

        public event CertificateValidationEventHandler CertificateValidation;

        public Task Update(SecurityConfiguration configuration)
        {
            _autoAccept = configuration.AutoAcceptUntrustedCertificates;
            return Task.CompletedTask;
        }

        /// <returns>null when the server is accepted, else the failure.</returns>
        internal ServiceResult Validate(X509Certificate2 serverCertificate)
        {
            DateTime now = DateTime.Now;
            ServiceResult error = serverCertificate != null
                && (now < serverCertificate.NotBefore || now > serverCertificate.NotAfter)
                    ? new ServiceResult(StatusCodes.BadCertificateTimeInvalid,
                        new LocalizedText("The server certificate is outside its validity period."))
                    : new ServiceResult(StatusCodes.BadCertificateUntrusted,
                        new LocalizedText("The client does not trust the server certificate."));
            if (_autoAccept && error.StatusCode == StatusCodes.BadCertificateUntrusted)
            {
                return null;
            }

            var e = new CertificateValidationEventArgs(error);
            CertificateValidation?.Invoke(this, e);
            return e.Accept ? null : error;
        }
    }
}
