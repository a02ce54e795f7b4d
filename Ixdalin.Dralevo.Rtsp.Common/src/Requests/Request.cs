/*
 * Passes its request line to Message as the first line; unlike its subclasses, the body argument
 * is required.
 */
using Ixdalin.Dralevo.Rtsp.Common.Base;

namespace Ixdalin.Dralevo.Rtsp.Common.Requests;

public record Request(
    RequestLine RequestLine,
    Header Header,
    Body? Body)
    : Message(RequestLine, Header, Body);
