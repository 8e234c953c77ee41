/*
 * Lists the certificates in the current user's personal store that fit the OPC UA client, and
 * converts between certificates and the 'application URI|thumbprint' display strings used to pick
 * them. A certificate qualifies when its key usage has all four required flags, its enhanced key
 * usage includes server or client authentication, and the security manager, if present, does not
 * report it revoked. Thumbprints taken from display strings are later resolved back to a
 * certificate in the same store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using _3S.ElreVia.Core;
using _3S.ElreVia.Core.Security;
using _3S.ElreVia.Utilities;

namespace ELREVIA.OpcUaClientEditor.Datasources
{
    abstract class X509CertificateHelper
    {
        const string ENHANCED_KEY_USAGE_SERVER_AUTH_OID = "1.3.6.1.5.5.7.3.1";
        const string ENHANCED_KEY_USAGE_CLIENT_AUTH_OID = "1.3.6.1.5.5.7.3.2";
        const string ALTERNATIVE_SUBJECT_NAME_OID = "2.5.29.17";

        internal static IEnumerable<X509Certificate2> DetermineAvailableCertificates()
        {
            // Passes null as the provider when there is no security manager or no extended
            // certificate provider, and then revocation is not checked.
            return DetermineAvailableCertificates(((APEnvironment.SecurityMgrOrNull as ISecurityManager2)?.X509CertificateProvider as IX509CertificateProvider2), StoreName.My, StoreLocation.CurrentUser);
        }

        static IEnumerable<X509Certificate2> DetermineAvailableCertificates(IX509CertificateProvider2 securityManager, StoreName storeName, StoreLocation storeLocation)
        {
            var availableCertificates = new LList<X509Certificate2>();

            X509Store store = null;
            // Tracks whether Open succeeded, so Close is called only on an opened store, even when
            // Open or reading the certificates throws.
            bool isOpened = false;
            try
            {
                store = new X509Store(storeName, storeLocation);
                store.Open(OpenFlags.ReadOnly);
                isOpened = true;
                if (store.Certificates != null && 0 < store.Certificates.Count)
                {
                    // AddRange runs the lazy filter right away, while the store is still open.
                    availableCertificates.AddRange(DetermineAvailableCertifcates(securityManager, store.Certificates));
                }
            }
            finally
            {
                if (isOpened)
                {
                    store?.Close();
                }
            }

            return availableCertificates;
        }

        /// <summary>
        /// Finds the display string whose thumbprint part equals the given thumbprint; an empty
        /// thumbprint or no match yields the 'no certificate' text.
        /// </summary>
        internal static string GetDisplayName(string stThumbprint, IEnumerable<string> allDisplayNames)
        {
            if (string.IsNullOrEmpty(stThumbprint))
            {
                return Strings.Certificate_None;
            }

            string stFoundDisplayName = allDisplayNames.FirstOrDefault(
                (stDisplayName) => (stThumbprint == GetThumbprint(stDisplayName)));

            if (string.IsNullOrEmpty(stFoundDisplayName))
            {
                return Strings.Certificate_None;
            }

            return stFoundDisplayName;
        }

        internal static string GetDisplayName(X509Certificate2 cert)
        {
            // Builds 'URI|thumbprint'; e.g. a certificate with URI urn:x and thumbprint AB12 gives
            // 'urn:x|AB12'.
            return GetAlternativeSubjectName(cert) + "|" + cert.Thumbprint;
        }

        internal static string GetThumbprint(string stDisplayName)
        {
            // Expects exactly one '|'; a string with none or with several gives an empty result,
            // which never equals a non-empty thumbprint in GetDisplayName.
            string[] parts = stDisplayName.Split('|');
            if (2 == parts.Length)
            {
                return parts[1];
            }

            return string.Empty;
        }

        internal static string GetApplicationUri(string stDisplayName)
        {
            string[] parts = stDisplayName.Split('|');
            if (2 == parts.Length)
            {
                return parts[0];
            }

            return string.Empty;
        }

        internal static string GetAlternativeSubjectName(X509Certificate2 cert)
        {
            if (cert == null)
            {
                // With no certificate, the application URI from X509CertificateGenerator is used.
                return X509CertificateGenerator.ApplicationUri;
            }

            X509Extension extensionAlternativeSubjectName = cert.Extensions.OfType<X509Extension>().FirstOrDefault((ext) => (ALTERNATIVE_SUBJECT_NAME_OID == ext.Oid.Value));
            if (extensionAlternativeSubjectName == null)
            {
                return string.Empty;
            }

            // Formats the subject alternative name extension as text, one entry per line, and
            // expects a single 'URL=value' entry; several entries, another kind of entry, or a
            // value containing '=' give a different part count or prefix and so an empty string.
            string[] parts = new AsnEncodedData(extensionAlternativeSubjectName.Oid, extensionAlternativeSubjectName.RawData).Format(multiLine: true)
                .TrimEnd('\r', '\n').Split('=');
            if (2 != parts.Length)
            {
                return string.Empty;
            }

            if (!"url".Equals(parts[0], StringComparison.InvariantCultureIgnoreCase))
            {
                return string.Empty;
            }

            return parts[1];
        }

        internal static X509Certificate2 FindCertificateByThumbprint(string stThumbprint, out string stStorePath)
        {
            stStorePath = null;

            // Searches only the current user's personal store, the same store
            // DetermineAvailableCertificates lists.
            var cert = FindCertificateByThumbprint(StoreName.My, StoreLocation.CurrentUser, stThumbprint);
            if (cert != null)
            {
                // Reports the searched store as CurrentUser\My; stStorePath stays null when
                // nothing is found.
                stStorePath = string.Format("{0}\\{1}", StoreLocation.CurrentUser, StoreName.My);
                return cert;
            }

            return null;
        }

        static X509Certificate2 FindCertificateByThumbprint(StoreName storeName, StoreLocation storeLocation, string stThumbprint)
        {
            X509Certificate2 cert = null;

            X509Store store = null;
            bool isOpened = false;
            try
            {
                store = new X509Store(storeName, storeLocation);
                store.Open(OpenFlags.OpenExistingOnly);
                isOpened = true;
                // validOnly false also returns expired or otherwise invalid certificates; the
                // first match is used.
                var foundCerts = store.Certificates.Find(X509FindType.FindByThumbprint, stThumbprint, validOnly: false);
                if (0 < foundCerts.Count)
                {
                    cert = foundCerts[0];
                }
            }
            finally
            {
                if (isOpened)
                {
                    store?.Close();
                }
            }

            return cert;
        }

        static IEnumerable<X509Certificate2> DetermineAvailableCertifcates(IX509CertificateProvider2 securityManager, X509Certificate2Collection certificates)
        {
            foreach (X509Certificate2 cert in certificates)
            {
                if (cert.Extensions != null
                    && HasRequiredKeyUsages(cert)
                    && HasRequiredEnhancedKeyUsages(cert))
                {
                    bool isRevoked = false;
                    // Without a security manager the call is skipped and isRevoked stays false, so
                    // the certificate is offered.
                    securityManager?.VerifyCertificate(X509UseCase.Security, cert, DateTime.Now, out isRevoked, 
                        out bool isUntrusted);
                    if (!isRevoked)
                    {
                        yield return cert;
                    }
                }
            }
        }

        static bool HasRequiredKeyUsages(X509Certificate2 cert)
        {
            // A certificate without a key usage extension is rejected; with one, DataEncipherment,
            // KeyEncipherment, NonRepudiation and DigitalSignature must all be set.
            X509KeyUsageExtension keyUsageExt = cert.Extensions.OfType<X509KeyUsageExtension>().FirstOrDefault();
            if (keyUsageExt == null)
            {
                return false;
            }
            return keyUsageExt.KeyUsages.HasFlag(X509KeyUsageFlags.DataEncipherment)
                && keyUsageExt.KeyUsages.HasFlag(X509KeyUsageFlags.KeyEncipherment)
                && keyUsageExt.KeyUsages.HasFlag(X509KeyUsageFlags.NonRepudiation)
                && keyUsageExt.KeyUsages.HasFlag(X509KeyUsageFlags.DigitalSignature);
        }

        static bool HasRequiredEnhancedKeyUsages(X509Certificate2 cert)
        {
            X509EnhancedKeyUsageExtension enhancedExt = cert.Extensions.OfType<X509EnhancedKeyUsageExtension>().FirstOrDefault();
            if (enhancedExt == null)
            {
                return false;
            }
            // Either server or client authentication is enough; a missing enhanced key usage
            // extension rejects the certificate.
            return HasRequiredEnhancedKeyUsage(enhancedExt, ENHANCED_KEY_USAGE_SERVER_AUTH_OID)
                || HasRequiredEnhancedKeyUsage(enhancedExt, ENHANCED_KEY_USAGE_CLIENT_AUTH_OID);
        }

        static bool HasRequiredEnhancedKeyUsage(X509EnhancedKeyUsageExtension ext, string stOidValue)
        {
            // i holds the count while idx walks the usages, comparing OID strings exactly.
            for (int i = ext.EnhancedKeyUsages.Count, idx = 0; idx < i; idx++)
            {
                if(ext.EnhancedKeyUsages[idx].Value == stOidValue)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
