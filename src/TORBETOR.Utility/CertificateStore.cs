/*
 * Ensures the local machine store holds an unexpired certificate for this machine's name with the
 * configured friendly name, creating a self-signed one when none is found.
 * EnsureCertificateIsWellCreated drives the flow: it looks the certificate up through
 * GetCertificatesBySubjectName, creates it if missing, polls until the store returns it, and on
 * Windows binds its thumbprint to port 443 with netsh. The three constructor values are fixed for
 * the instance and used by every step.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace TORBETOR.Utility
{
    /// <summary>
    /// Keeps the agent's self-signed HTTPS certificate in the local machine store: subject is the
    /// machine name, found again by its friendly name, and bound to port 443 for the application
    /// id on Windows.
    /// </summary>
    public class CertificateStore : ICertificateStore
    {
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);
        private readonly string _machineName;
        private readonly string _friendlyName;
        private readonly string _appId;

        public CertificateStore(string machineName, string friendlyName, string appId)
        {
            _machineName = machineName;
            _friendlyName = friendlyName;
            _appId = appId;
        }

        public X509Certificate2Collection GetCertificatesBySubjectName(StoreName storeName, string subjectNameToFind)
        {
            var store = new X509Store(storeName, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                // FindBySubjectName matches any certificate whose subject contains the text, and
                // with validOnly false it also returns untrusted or expired ones, so callers
                // filter further.
                return store.Certificates.Find(X509FindType.FindBySubjectName, subjectNameToFind, false);
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// Creates the certificate when no valid one with the friendly name exists, then waits up
        /// to the timeout for the store to list it and binds it to port 443.
        /// </summary>
        public void EnsureCertificateIsWellCreated(StoreName storeName, TimeSpan? timeout = null)
        {
            var certificate = FindOwnCertificate(storeName) ?? Create(storeName);

            var deadline = DateTime.UtcNow + (timeout ?? DefaultTimeout);
            // Polls every 500 ms and checks the deadline before each sleep; with the default 30 s
            // that is about 60 tries before AppException.
            while (FindOwnCertificate(storeName) == null)
            {
                if (DateTime.UtcNow > deadline)
                {
                    throw new AppException("Certificate '{0}' is not in the {1} store", _friendlyName, storeName);
                }
                Thread.Sleep(500);
            }

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                Bind(certificate);
            }
        }

        private X509Certificate2 FindOwnCertificate(StoreName storeName)
        {
            // NotAfter is in local time, hence DateTime.Now; an expired certificate is passed
            // over, so a new one gets created while the old one stays in the store.
            return GetCertificatesBySubjectName(storeName, _machineName).Cast<X509Certificate2>()
                .FirstOrDefault(c => c.FriendlyName == _friendlyName && c.NotAfter > DateTime.Now);
        }

        private X509Certificate2 Create(StoreName storeName)
        {
            using (var rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=" + _machineName, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                // Enhanced key usage of server authentication, marked non-critical, so the
                // certificate can serve TLS.
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
                    new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                var names = new SubjectAlternativeNameBuilder();
                names.AddDnsName(_machineName);
                names.AddDnsName("localhost");
                request.CertificateExtensions.Add(names.Build());

                var created = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(10));
                // The key from CreateSelfSigned lives only with the rsa object disposed below; the
                // round trip through PFX with MachineKeySet and PersistKeySet stores the private
                // key in the machine key store so it outlives this method.
                var certificate = new X509Certificate2(created.Export(X509ContentType.Pfx), (string)null,
                    X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet) { FriendlyName = _friendlyName };

                var store = new X509Store(storeName, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate);
                store.Close();
                return certificate;
            }
        }

        private void Bind(X509Certificate2 certificate)
        {
            RunNetsh("http delete sslcert ipport=0.0.0.0:443");
            RunNetsh($"http add sslcert ipport=0.0.0.0:443 certhash={certificate.Thumbprint} appid={_appId}");
        }

        private static void RunNetsh(string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("netsh", arguments) { UseShellExecute = false, CreateNoWindow = true }))
            {
                process?.WaitForExit();
            }
        }
    }
}
