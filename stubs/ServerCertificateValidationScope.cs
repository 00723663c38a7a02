// Replacement for the outside support-framework library (IXVEVO.SupportFramework), which is not
// in this repository: only the members that SydaRo calls, written from its callers.
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.SupportFramework.ServiceManager.Utilities
{
    /// <summary>
    /// Puts a process-wide server certificate validation callback in place for the life of the
    /// scope and restores the previous one on Dispose.
    /// </summary>
    public sealed class ServerCertificateValidationScope : IDisposable
    {
        private readonly RemoteCertificateValidationCallback previous;
        private readonly bool replaced;

        /// <summary>A scope that leaves the process callback as it is.</summary>
        public ServerCertificateValidationScope()
        {
        }

        /// <summary>Uses callback (null: the default system validation) until Dispose.</summary>
        public ServerCertificateValidationScope(RemoteCertificateValidationCallback callback)
        {
            previous = ServicePointManager.ServerCertificateValidationCallback;
            ServicePointManager.ServerCertificateValidationCallback = callback;
            replaced = true;
        }

        /// <summary>
        /// Accepts a server certificate only when the system found no policy error.
        /// </summary>
        public bool ValidateSSLCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None && certificate != null;
        }

        public void Dispose()
        {
            if (replaced)
            {
                ServicePointManager.ServerCertificateValidationCallback = previous;
            }
        }
    }
}
