using Ixdalin.Dralevo.Rtsp.Common.Base;

namespace Ixdalin.Dralevo.Rtsp.Common.Responses;

/// <summary>
/// The primary constructor is the first public one, so RtspSerializer can build a Response from
/// (status line, header, body).
/// </summary>
public record Response(
    StatusLine StatusLine,
    Header Header,
    Body? Body)
    : Message(StatusLine, Header, Body);
