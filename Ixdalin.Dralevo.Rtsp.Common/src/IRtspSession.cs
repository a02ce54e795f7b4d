/*
 * Represents one session: its info, packet source, sinks, id, state and credentials. Requests come
 * in through HandleRequest, and cleanup goes through Dispose.
 */
using Ixdalin.Dralevo.Rtsp.Common.Requests;
using System;
using System.Collections.Generic;
using System.Net;

namespace Ixdalin.Dralevo.Rtsp.Common
{
    public interface IRtspSession : IDisposable
    {
        RtspSessionInfo Info { get; }
        IPacketSource PacketSource { get; }
        IRtspSink RtspSink { get; }
        IInterleavedRtpSink RtpSink { get; }
        string Id { get; }
        RtspSessionState State { get; }
        IEnumerable<NetworkCredential> Credentials { get; }
        void HandleRequest(Request request);
    }

    /// <summary>
    /// Three states; Init is 0 and thus the default value.
    /// </summary>
    public enum RtspSessionState
    {
        Init,
        Ready,
        Playing
    }
}
