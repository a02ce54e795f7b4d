/*
 * Accepts TCP clients for the RTSP metadata server and keeps the list of sessions it has created.
 * Startup starts the listener and runs Listen on a pool thread. Listen loops on AcceptTcpClient,
 * sets each client's timeouts and wraps it in a TcpSession that shares the Dispatcher, the
 * credentials and the optional TLS certificate. Shutdown clears IsListening and stops the
 * listener, which makes the blocked accept fail so the loop ends. It then waits for the loop,
 * closes the sessions that are still held and disposes the certificate.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Ixdalin.Dralevo.RtspMetadataServer;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.RtspMetadataServer;

public sealed class RtspServer : IDisposable
{
    /// <summary>
    /// A single instance is created per server and handed to every TcpSession, so all clients share
    /// it.
    /// </summary>
    public Dispatcher Dispatcher { get; } = new Dispatcher();

    private const int DefaultTimeout = 60000;

    private readonly ILogger<RtspServer> m_logger;
    private readonly IEnumerable<NetworkCredential> m_credentials;
    private readonly X509Certificate2? m_certificate;
    private readonly TcpListener m_listener;

    private Task? m_listenTask;
    /// <summary>
    /// Written by the Listen thread and read by Shutdown only after the listen task has finished.
    /// </summary>
    internal readonly List<TcpSession> m_tcpSessions = new();

    public int SendTimeout { get; set; } = DefaultTimeout;
    public int ReceiveTimeout { get; set; } = DefaultTimeout;

    public RtspServer(
        IPEndPoint endpoint,
        IEnumerable<NetworkCredential>? credentials = null,
        bool useTls = false,
        ILogger<RtspServer>? logger = null)
    {
        m_logger = logger;

        // With no credentials given, an empty list is passed on; RtspSession treats an empty list
        // as no authentication.
        m_credentials = credentials ?? new List<NetworkCredential>();
        if (useTls)
        {
            // Created only when TLS is requested; it stays null otherwise and is passed to each
            // session as is.
            m_certificate = CreateSelfSignedCertificate();
        }

        m_listener = new TcpListener(endpoint);
    }

    public void Dispose() => Shutdown();

    public IPEndPoint ServerEndPoint => (IPEndPoint)m_listener.LocalEndpoint;
    public bool IsListening { get; private set; }

    public void Startup()
    {
        // m_listenTask is never cleared, so a server that has been shut down cannot be started
        // again and throws here.
        if (IsListening || m_listenTask != null)
        {
            throw new InvalidOperationException("Server is already running");
        }

        m_logger?.ServerStarting();

        try
        {
            m_listener.Start();
            IsListening = true;
            m_listenTask = Task.Run(Listen);
        }
        catch (SocketException ex)
        {
            // If Start fails, for example because the port is taken, the listener is stopped and
            // the exception is rethrown to the caller.
            m_listener.Stop();

            m_logger?.ServerPortUnavailable(ex, ServerEndPoint.Port);
            throw;
        }
    }

    public void Shutdown()
    {
        IsListening = false;
        // Stopping the listener breaks a pending AcceptTcpClient with a SocketException, so it has
        // to come after IsListening is cleared for the exception filters in Listen to see a
        // shutdown.
        m_listener.Stop();
        m_listenTask?.Wait();

        // Sessions are closed only after the accept loop has ended, so no new session can be added
        // while this runs.
        m_tcpSessions.ForEach(s => s.Close());

        m_logger?.ServerShutdown();
        m_certificate?.Dispose();
    }

    private void Listen()
    {
        // Read once: Stop disposes the socket, and reading it from here afterwards would throw.
        var endPoint = ServerEndPoint;
        m_logger?.ServerStartListening(endPoint);

        try
        {
            while (IsListening)
            {
                // Sessions whose IsRunning is false are pruned only here, once before each accept.
                ClearCompletedSessions();
                TcpClient client = m_listener.AcceptTcpClient();
                client.ReceiveTimeout = ReceiveTimeout;
                client.SendTimeout = SendTimeout;
                var tcpSession = new TcpSession(client, Dispatcher, m_credentials, m_certificate, m_logger);
                m_tcpSessions.Add(tcpSession);
            }
        }
        catch (SocketException ex) when (ex.SocketErrorCode == SocketError.Interrupted && !IsListening)
        {
            // Interrupted while not listening is the normal way the loop ends on Shutdown; any
            // other socket error is logged as an error below.
            m_logger?.ServerInterruptByShutdown(ex);
        }
        catch (SocketException ex)
        {
            m_logger?.ServerSocketError(ex);
        }
        catch (InvalidOperationException ex) when (!IsListening)
        {
            // On Windows we can end up here if the shutdown is issued before AcceptTcpClient is called
            m_logger?.ServerShutdownBeforeAccept(ex);
        }
        finally
        {
            m_logger?.ServerStopListening(endPoint);
        }
    }

    private void ClearCompletedSessions() => m_tcpSessions.RemoveAll(s => s.IsRunning == false);

    private static X509Certificate2 CreateSelfSignedCertificate()
    {
        string subject = "CN=localhost";
        X500DistinguishedName distinguishedName = new X500DistinguishedName(subject);

        using RSA rsa = RSA.Create(2048);
        // Builds a self-signed certificate with a 2048-bit RSA key signed with SHA-512 and PKCS#1
        // padding, valid for ten years from now.
        var certRequest = new CertificateRequest(
            distinguishedName,
            rsa,
            HashAlgorithmName.SHA512,
            RSASignaturePadding.Pkcs1);

        // The subject alternative names cover IPv4 and IPv6 loopback and localhost, so only local
        // host names validate.
        var sanBuilder = new SubjectAlternativeNameBuilder();
        sanBuilder.AddIpAddress(IPAddress.Loopback);
        sanBuilder.AddIpAddress(IPAddress.IPv6Loopback);
        sanBuilder.AddDnsName("localhost");
        certRequest.CertificateExtensions.Add(sanBuilder.Build());

        DateTimeOffset notBefore = DateTimeOffset.Now;
        DateTimeOffset notAfter = DateTimeOffset.Now.AddYears(10);
        // The certificate is exported to PFX, which includes the private key, and then re-imported
        // from those bytes.
        byte[]? exportedCert = certRequest.CreateSelfSigned(notBefore, notAfter)
                                        .Export(X509ContentType.Pfx, (string?)null);

        return new X509Certificate2(exportedCert);
    }
}
