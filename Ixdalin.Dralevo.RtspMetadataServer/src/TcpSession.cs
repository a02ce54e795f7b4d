using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Ixdalin.Dralevo.Rtsp.Common;
using Ixdalin.Dralevo.Rtsp.Common.Base;
using Ixdalin.Dralevo.Rtsp.Common.Exceptions;
using Ixdalin.Dralevo.Rtsp.Common.Requests;
using Ixdalin.Dralevo.Rtsp.Common.Responses;
using Ixdalin.Dralevo.Rtsp.Common.Rtsp;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.RtspMetadataServer;

/// <summary>
/// Serves one accepted client on its own thread: TLS first when a certificate is given, then
/// RTSP requests one by one. The first request names the path whose app creates the RTSP session;
/// every request then goes to that session. Reads and writes time out as set on the TcpClient.
/// </summary>
internal sealed class TcpSession
{
    private const string ContentLengthPrefix = "Content-Length:";

    private readonly TcpClient m_client;
    private readonly Dispatcher m_dispatcher;
    private readonly IEnumerable<NetworkCredential> m_credentials;
    private readonly X509Certificate2? m_certificate;
    private readonly ILogger<RtspServer>? m_logger;
    private readonly IPEndPoint m_localEndPoint;
    private readonly IPEndPoint m_remoteEndPoint;
    private readonly Task m_task;

    private volatile bool m_running = true;
    private volatile bool m_closing;

    public TcpSession(
        TcpClient client,
        Dispatcher dispatcher,
        IEnumerable<NetworkCredential> credentials,
        X509Certificate2? certificate,
        ILogger<RtspServer>? logger)
    {
        m_client = client;
        m_dispatcher = dispatcher;
        m_credentials = credentials;
        m_certificate = certificate;
        m_logger = logger;
        m_localEndPoint = (IPEndPoint)client.Client.LocalEndPoint!;
        m_remoteEndPoint = (IPEndPoint)client.Client.RemoteEndPoint!;

        m_logger?.TcpSessionAcceptedConnection(m_remoteEndPoint);
        m_task = Task.Factory.StartNew(Run, TaskCreationOptions.LongRunning);
    }

    public bool IsRunning => m_running;

    /// <summary>
    /// Closes the connection, which ends a blocked read, and waits until the session is gone.
    /// </summary>
    public void Close()
    {
        m_closing = true;
        m_client.Close();
        Task.WaitAny(m_task);
    }

    private void Run()
    {
        IRtspSession? session = null;
        try
        {
            using var stream = OpenStream();
            var sink = new TcpSink(stream);
            // Buffers reads only; the sink writes to the stream itself.
            var reader = new BufferedStream(stream);

            string? text;
            while ((text = ReadMessage(reader)) != null)
            {
                Request request;
                try
                {
                    request = RtspSerializer.Deserialize<Request>(text);
                }
                catch (RtspException ex)
                {
                    m_logger?.TcpSessionParseRtspFailed(ex, ex.Message);
                    continue;
                }

                session ??= m_dispatcher.CreateSession(request.RequestLine.Uri, sink, m_localEndPoint,
                    m_remoteEndPoint, m_credentials);
                if (session == null)
                {
                    m_logger?.TcpSessionNoAppFound(request.RequestLine.Uri);
                    sink.Send(new StatusResponse(StatusCode.NotFound, request.Header.CSeq));
                    continue;
                }

                session.HandleRequest(request);
            }

            m_logger?.TcpSessionFinishedReading(m_remoteEndPoint);
        }
        catch (Exception ex) when (m_closing && ex is IOException or ObjectDisposedException or SocketException)
        {
            m_logger?.TcpSessionClientClosedByShutdown(ex);
        }
        catch (IOException ex) when (ex.InnerException is SocketException { SocketErrorCode: SocketError.TimedOut })
        {
            m_logger?.TcpSessionClientTimedOut(ex);
        }
        catch (IOException ex)
        {
            m_logger?.TcpSessionClientDisconnectedUnexpectedly(ex);
        }
        catch (AuthenticationException ex)
        {
            // A failed TLS handshake, or digest credentials refused a second time.
            m_logger?.TcpSessionRejectedConnection(ex, m_remoteEndPoint);
        }
        finally
        {
            session?.Dispose();
            m_client.Close();
            m_running = false;
            m_logger?.TcpSessionClosedConnection();
        }
    }

    private Stream OpenStream()
    {
        var stream = m_client.GetStream();
        if (m_certificate == null)
        {
            return stream;
        }

        var sslStream = new SslStream(stream, false);
        sslStream.AuthenticateAsServer(m_certificate);
        return sslStream;
    }

    /// <summary>
    /// Reads one RTSP message: the header up to the empty line, then Content-Length bytes of body.
    /// Interleaved frames the client sends (RTCP, '$' framing of RFC 2326 section 10.12) are
    /// skipped. Returns null when the client has closed the connection.
    /// </summary>
    private static string? ReadMessage(Stream reader)
    {
        var header = new List<byte>();
        while (!EndsWithEmptyLine(header))
        {
            var b = reader.ReadByte();
            if (b < 0)
            {
                return null;
            }

            if (header.Count == 0 && b == '$')
            {
                var frameHeader = new byte[3];
                reader.ReadExactly(frameHeader);
                reader.ReadExactly(new byte[(frameHeader[1] << 8) | frameHeader[2]]);
                continue;
            }

            header.Add((byte)b);
        }

        var text = Encoding.UTF8.GetString(header.ToArray());
        var body = new byte[GetContentLength(text)];
        reader.ReadExactly(body);
        return text + Encoding.UTF8.GetString(body);
    }

    private static bool EndsWithEmptyLine(List<byte> data) =>
        data.Count >= 4 && data[^4] == '\r' && data[^3] == '\n' && data[^2] == '\r' && data[^1] == '\n';

    private static int GetContentLength(string header)
    {
        foreach (var line in header.Split("\r\n"))
        {
            if (line.StartsWith(ContentLengthPrefix, StringComparison.OrdinalIgnoreCase)
                && int.TryParse(line.AsSpan(ContentLengthPrefix.Length), out var length) && length > 0)
            {
                return length;
            }
        }

        return 0;
    }
}
