using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

namespace App.Values
{
    /// <summary>
    /// One certificate or key and where it is kept: a user or machine store, a PFX, PEM, PPK or
    /// SSH key file, or key data given directly.
    /// </summary>
    internal sealed class CertificateEntry
    {
        private const int User = 0, Machine = 1, PemKeyFile = 6, PublicKeyFile = 8, PublicKeyBlob = 9,
            SshPublicKeyFile = 13, PpkFile = 14;

        private readonly int storeType;
        private readonly byte[] store;
        private readonly string password;
        private readonly string subject;
        private readonly X509Certificate2 certificate;
        private readonly string privateKey = "";
        private readonly byte[] encoded = new byte[0];

        // A certificate listed from a store: its Base64 DER encoding.
        public CertificateEntry(int storeType, string password, byte[] store, string encoded)
        {
            this.storeType = storeType;
            this.password = password;
            this.store = store;
            certificate = new X509Certificate2(Convert.FromBase64String(encoded));
            this.encoded = certificate.RawData;
            subject = certificate.Subject;
        }

        // Public key data (a certificate in PEM or Base64 text).
        public CertificateEntry(byte[] keyData) : this(PublicKeyBlob, keyData, "", "*")
        {
        }

        // Key data kept in memory.
        public CertificateEntry(int storeType, byte[] store, string password, string subject)
        {
            this.storeType = storeType;
            this.store = store;
            this.password = password;
            this.subject = subject;
            encoded = store;
            if (storeType == PublicKeyBlob) certificate = ParseCertificate(ByteConverter.ToText(store));
        }

        // A certificate file (.cer or .der).
        public CertificateEntry(string path)
        {
            storeType = PublicKeyFile;
            store = ByteConverter.ToBytes(path);
            password = "";
            subject = "*";
            var data = File.ReadAllBytes(path);
            var text = Encoding.ASCII.GetString(data);
            certificate = text.Contains("-----BEGIN") ? ParseCertificate(text) : new X509Certificate2(data);
            encoded = ByteConverter.ToBytes(ToPem(certificate));
        }

        // The certificate with this subject ("*": the first) in a store or a key file.
        public CertificateEntry(int storeType, string store, string password, string subject)
        {
            this.storeType = storeType;
            this.store = ByteConverter.ToBytes(store);
            this.password = password;
            this.subject = subject;
            switch (storeType)
            {
                case User:
                case Machine:
                    var certStore = CertificateManager.OpenStore(store, storeType == User ? StoreLocation.CurrentUser : StoreLocation.LocalMachine);
                    try
                    {
                        certificate = Find(certStore.Certificates, subject);
                    }
                    finally
                    {
                        certStore.Close();
                    }
                    break;
                case PemKeyFile:
                    var pem = File.ReadAllText(store);
                    var key = Regex.Match(pem, "-----BEGIN [A-Z ]*PRIVATE KEY-----.*?-----END [A-Z ]*PRIVATE KEY-----", RegexOptions.Singleline);
                    var cert = Regex.Match(pem, "-----BEGIN CERTIFICATE-----.*?-----END CERTIFICATE-----", RegexOptions.Singleline);
                    if (!key.Success && !cert.Success) throw new ErrorInfo(271, "No key or certificate in " + store + ".");
                    privateKey = key.Value;
                    if (cert.Success)
                    {
                        encoded = ByteConverter.ToBytes(cert.Value);
                        certificate = ParseCertificate(cert.Value);
                    }
                    break;
                case PpkFile:
                    privateKey = File.ReadAllText(store);
                    if (!privateKey.StartsWith("PuTTY-User-Key-File-")) throw new ErrorInfo(271, store + " is not a PuTTY key file.");
                    break;
                case SshPublicKeyFile:
                    encoded = File.ReadAllBytes(store);
                    if (!Regex.IsMatch(ByteConverter.ToText(encoded), "^(ssh-|ecdsa-)")) throw new ErrorInfo(271, store + " is not an SSH public key.");
                    break;
                default:
                    throw new ErrorInfo(270, "Unsupported store type " + storeType + ".");
            }
        }

        // The first certificate with a private key whose subject or common name is the subject.
        private static X509Certificate2 Find(X509Certificate2Collection certificates, string subject)
        {
            foreach (var candidate in certificates)
            {
                if (!candidate.HasPrivateKey) continue;
                if (subject == "*" || candidate.Subject == subject || candidate.GetNameInfo(X509NameType.SimpleName, false) == subject) return candidate;
            }
            throw new ErrorInfo(272, "No certificate with a private key for subject " + subject + ".");
        }

        private static X509Certificate2 ParseCertificate(string text)
        {
            var body = Regex.Replace(text, "-----[A-Z ]+-----|\\s", "");
            try
            {
                return new X509Certificate2(Convert.FromBase64String(body));
            }
            catch (FormatException e)
            {
                throw new ErrorInfo(e, 271, "Not a certificate: " + e.Message);
            }
        }

        private static string ToPem(X509Certificate2 cert)
        {
            return "-----BEGIN CERTIFICATE-----\r\n" + Convert.ToBase64String(cert.RawData, Base64FormattingOptions.InsertLineBreaks) + "\r\n-----END CERTIFICATE-----";
        }

        internal int GetStoreType() { return storeType; }

        internal byte[] GetStore() { return store; }

        internal string GetStorePassword() { return password; }

        // The common name of the subject ("issued to").
        internal string GetSubject() { return certificate != null ? certificate.GetNameInfo(X509NameType.SimpleName, false) : subject; }

        // The common name of the issuer ("issued by").
        internal string GetIssuer() { return certificate != null ? certificate.GetNameInfo(X509NameType.SimpleName, true) : ""; }

        // The expiry as "dd-MMM-yyyy HH:mm:ss".
        internal string GetExpirationDate()
        {
            return certificate == null ? "" : certificate.NotAfter.ToString("dd-MMM-yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        // The private key's text, for key files.
        internal string GetPrivateKey() { return privateKey; }

        // The certificate or public key as bytes.
        internal byte[] GetEncoded() { return encoded; }

        // The certificate with its private key, for a TLS server.
        internal X509Certificate2 X509() { return certificate; }
    }

    /// <summary>
    /// Lists certificate stores and the certificates in a store or PFX file.
    /// </summary>
    internal sealed class CertificateManager
    {
        private readonly ICertificateCallbacks callbacks;
        private int certStoreType;
        private string certStorePassword = "";
        private byte[] certStore = new byte[0];

        private static readonly StoreName[] StoreNames =
        {
            StoreName.My, StoreName.Root, StoreName.CertificateAuthority, StoreName.AddressBook, StoreName.AuthRoot,
            StoreName.TrustedPeople, StoreName.TrustedPublisher, StoreName.Disallowed
        };

        public CertificateManager(object component, ICertificateCallbacks callbacks)
        {
            this.callbacks = callbacks;
        }

        internal int GetCertStoreType() { return certStoreType; }

        internal void SetCertStoreType(int value) { certStoreType = value; }

        internal string GetCertStorePassword() { return certStorePassword; }

        internal void SetCertStorePassword(string value) { certStorePassword = value ?? ""; }

        internal byte[] GetCertStore() { return certStore; }

        internal void SetCertStore(byte[] value) { certStore = value; }

        // The certificate chosen for use; nothing here reads it.
        internal void SetCertificate(CertificateEntry value) { }

        // Names the current user's stores that exist.
        internal void ListUserStores() { ListStores(StoreLocation.CurrentUser); }

        // Names the machine's stores that exist.
        internal void ListMachineStores() { ListStores(StoreLocation.LocalMachine); }

        private void ListStores(StoreLocation location)
        {
            foreach (var name in StoreNames)
            {
                var store = new X509Store(name, location);
                try
                {
                    store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                    callbacks.FireStoreList(name == StoreName.My ? "MY" : name == StoreName.CertificateAuthority ? "CA" : name.ToString());
                }
                catch (Exception)
                {
                    // the store does not exist for this account
                }
                finally
                {
                    store.Close();
                }
            }
        }

        // Reports each certificate of the current store or PFX file.
        internal void ListStoreCertificates()
        {
            var certificates = new X509Certificate2Collection();
            var name = ByteConverter.ToText(certStore);
            if (certStoreType == 0 || certStoreType == 1)
            {
                var store = OpenStore(name, certStoreType == 0 ? StoreLocation.CurrentUser : StoreLocation.LocalMachine);
                certificates.AddRange(store.Certificates);
                store.Close();
            }
            else if (certStoreType == 2)
            {
                try
                {
                    certificates.Import(name, certStorePassword, X509KeyStorageFlags.Exportable);
                }
                catch (Exception e)
                {
                    callbacks.FireError(273, e.Message);
                    throw new ErrorInfo(e, 273, "Cannot open " + name + ": " + e.Message);
                }
            }
            else
            {
                throw new ErrorInfo(270, "Store type " + certStoreType + " cannot be listed.");
            }
            foreach (var cert in certificates)
            {
                callbacks.FireCertList(cert.RawData, Convert.ToBase64String(cert.RawData), cert.Subject, cert.Issuer, cert.HasPrivateKey);
            }
        }

        // Opens a store by its name ("MY", "Root", ...) read-only.
        internal static X509Store OpenStore(string name, StoreLocation location)
        {
            var store = Enum.TryParse(name == "CA" ? "CertificateAuthority" : name, true, out StoreName known)
                ? new X509Store(known, location)
                : new X509Store(name, location);
            store.Open(OpenFlags.ReadOnly);
            return store;
        }
    }

    /// <summary>
    /// STAND-IN: switching the Windows account whose certificate store is listed needs Windows
    /// logon services, which this platform does not have. This stand-in keeps the current account:
    /// it accepts only that account and refuses any other.
    /// </summary>
    internal sealed class UserManager
    {
        // Switches to the account; only the current account can be had here.
        internal void ChangeUser(string domain, string account)
        {
            bool sameDomain = string.IsNullOrEmpty(domain) || string.Equals(domain, Environment.UserDomainName, StringComparison.OrdinalIgnoreCase);
            if (!sameDomain || !string.Equals(account, Environment.UserName, StringComparison.OrdinalIgnoreCase))
            {
                throw new ErrorInfo(274, "Only the current account (" + Environment.UserName + ") can be used on this platform.");
            }
        }

        // Back to the process's own account, which is never left here.
        internal void RevertToSelf()
        {
        }
    }
}
