/*
 * The SETUP request, carrying a request line, headers and optional body.
 */
using Ixdalin.Dralevo.Rtsp.Common.Base;

namespace Ixdalin.Dralevo.Rtsp.Common.Requests
{
    public record SetupRequest(RequestLine RequestLine, Header Header, Body? Body = null) : Request(RequestLine, Header, Body);
}
