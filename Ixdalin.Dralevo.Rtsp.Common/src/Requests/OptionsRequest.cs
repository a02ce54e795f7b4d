/*
 * Request record with an optional body, plus a shortcut constructor that needs only a URI and a
 * CSeq number.
 */
using System;
using Ixdalin.Dralevo.Rtsp.Common.Base;

namespace Ixdalin.Dralevo.Rtsp.Common.Requests;

public record OptionsRequest(
    RequestLine RequestLine,
    Header Header,
    Body? Body = null)
    : Request(RequestLine, Header, Body)
{
    /// <summary>
    /// Fixes the method to OPTIONS and the version to RTSP 1.0, builds the header from the CSeq
    /// alone, and leaves the body null.
    /// </summary>
    public OptionsRequest(Uri uri, uint cSeq)
        : this(
            new RequestLine(RtspMethod.OPTIONS, uri, RtspVersion.RTSP10),
            new Header(cSeq)
        )
    {
    }
}
