using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure;

/// <summary>
/// Certificate validation for the role's TLS connections (ServicePointManager).
/// </summary>
public static class CertificateCallbackHelper
{
    /// <summary>
    /// Accepts a certificate without errors, and the self-signed certificate of a server on this
    /// machine (loopback): the forensic search server and the RTSP metadata server use one.
    /// </summary>
    public static bool ValidateCertificateCallback(object sender, X509Certificate? certificate, X509Chain? chain, SslPolicyErrors sslPolicyErrors)
    {
        if (sslPolicyErrors == SslPolicyErrors.None)
        {
            return true;
        }

#pragma warning disable SYSLIB0014 // ServicePointManager hands the WebRequest as sender; a WebSocket hands its SslStream.
        return sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors
            && (sender is WebRequest { RequestUri.IsLoopback: true }
                || sender is SslStream { TargetHostName: var h } && IPAddress.TryParse(h, out var a) && IPAddress.IsLoopback(a));
#pragma warning restore SYSLIB0014
    }
}
