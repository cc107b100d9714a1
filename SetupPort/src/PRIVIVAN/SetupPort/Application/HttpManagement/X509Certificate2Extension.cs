/*
 * Static helpers that add, remove or look up a certificate in a named Windows certificate store,
 * opening and closing the store around each single operation.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace PRIVIVAN.SetupPort.Application.HttpManagement
{
    public static class X509Certificate2Extension
    {
        public static void AddCertToStore(this X509Certificate2 cert, StoreName st, StoreLocation sl)
        {
            X509Store store = new X509Store(st, sl);
            store.Open(OpenFlags.ReadWrite);
            store.Add(cert);
            store.Close();
        }

        public static void DelCertFromStore(this X509Certificate2 cert, StoreName st, StoreLocation sl)
        {
            X509Store store = new X509Store(st, sl);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(cert);
            store.Close();
        }

        /// <summary>
        /// FindBySubjectName matches on part of the subject name and, with validOnly false, also
        /// returns expired certificates, so callers must check the dates themselves. Only the first
        /// match is returned, and null if there is none.
        /// </summary>
        public static X509Certificate2 FindCertInStoreBySubjectName(string subjectName, StoreName st, StoreLocation sl)
        {
            X509Store store = new X509Store(st, sl);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection certCollection = store.Certificates
                .Find(X509FindType.FindBySubjectName,
                        subjectName, false);
            store.Close();
            if (certCollection.Count <= 0) return null;
            return certCollection[0];
        }
    }
}
