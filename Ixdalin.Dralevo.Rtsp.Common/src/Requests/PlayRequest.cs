/*
 * Request record that adds no members, except that the body defaults to null.
 */
using Ixdalin.Dralevo.Rtsp.Common.Base;

namespace Ixdalin.Dralevo.Rtsp.Common.Requests;

public record PlayRequest(
    RequestLine RequestLine,
    Header Header,
    Body? Body = null)
    : Request(RequestLine, Header, Body);
