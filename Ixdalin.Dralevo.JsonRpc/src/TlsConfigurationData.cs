/*
 * Carries optional client certificates that JsonRpcClient adds to its WebSocket.
 */
using System.Security.Cryptography.X509Certificates;

namespace Ixdalin.Dralevo.JsonRpc;

public record TlsConfigurationData
{
    public X509Certificate2Collection? LocalCertificates { get; init; }
}
