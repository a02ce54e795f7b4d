using System.Security.Cryptography.X509Certificates;

namespace Ixdalin.Dralevo.JsonRpc
{
    /// <summary>
    /// Defines the local certificates to communicate with the Json-Rpc host.
    /// </summary>
    public record TlsConfigurationData
    {
        /// <summary>
        /// Certificate chain to be sent to the host.
        /// </summary>
        public X509Certificate2Collection LocalCertificates { get; init; }
    }
}
