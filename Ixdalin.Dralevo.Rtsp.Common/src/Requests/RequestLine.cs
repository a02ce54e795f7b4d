/*
 * Pairs a method, target URI and version; being a FirstLine lets it head a Message.
 */
using System;
using Ixdalin.Dralevo.Rtsp.Common.Base;

namespace Ixdalin.Dralevo.Rtsp.Common.Requests;

public record RequestLine(RtspMethod Method, Uri Uri, RtspVersion Version) : FirstLine;
