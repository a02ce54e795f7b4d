/*
 * Request record that adds no members; the body may be left out and then defaults to null.
 */
using Ixdalin.Dralevo.Rtsp.Common.Base;

namespace Ixdalin.Dralevo.Rtsp.Common.Requests;

public record GetParameterRequest(
    RequestLine RequestLine,
    Header Header,
    Body? Body = null)
    : Request(RequestLine, Header, Body);
