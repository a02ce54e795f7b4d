/*
 * A record with value equality that pairs a session timeout with local and remote IP endpoints.
 */
using System;
using System.Net;

namespace Ixdalin.Dralevo.Rtsp.Common;

public record RtspSessionInfo(TimeSpan Timeout, IPEndPoint LocalEndPoint, IPEndPoint RemoteEndPoint);
