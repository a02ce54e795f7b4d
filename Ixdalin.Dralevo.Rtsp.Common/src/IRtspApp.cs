/*
 * Builds sessions from a URL, sinks, local and remote endpoints and credentials, and exposes a
 * settable timeout.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Ixdalin.Dralevo.Rtsp.Common
{
    public interface IRtspApp
    {
        TimeSpan Timeout { get; set; }
        IRtspSession CreateSession(Uri url, IRtspSink rtspSink, IInterleavedRtpSink rtpSink, IPEndPoint localEndPoint, IPEndPoint remoteEndPoint, IEnumerable<NetworkCredential> credentials);
    }
}
