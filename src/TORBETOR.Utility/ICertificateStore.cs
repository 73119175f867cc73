/*
 * Declares lookup of certificates by subject name within a given store, and a per-store operation
 * taking an optional timeout.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace TORBETOR.Utility
{
    public interface ICertificateStore
    {
        X509Certificate2Collection GetCertificatesBySubjectName(StoreName storeName, string subjectNameToFind);
        void
            EnsureCertificateIsWellCreated(StoreName storeName, TimeSpan? timeout = null);
    }
}
