/*
 * Request record with an optional body, plus a shortcut constructor that needs only a URI and a
 * CSeq number.
 */
using System;
using Ixdalin.Dralevo.Rtsp.Common.Base;

namespace Ixdalin.Dralevo.Rtsp.Common.Requests;

public record RedirectRequest(
    RequestLine RequestLine,
    Header Header,
    Body? Body = null)
    : Request(RequestLine, Header, Body)
{
    /// <summary>
    /// Fixes the method to REDIRECT and the version to RTSP 1.0, builds the header from the CSeq
    /// alone, and leaves the body null.
    /// </summary>
    public RedirectRequest(Uri uri, uint cSeq)
        : this(
            new RequestLine(RtspMethod.REDIRECT, uri, RtspVersion.RTSP10),
            new Header(cSeq)
        )
    {
    }
}
