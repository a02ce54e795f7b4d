using Ixdalin.Dralevo.Rtsp.Common.Base;

namespace Ixdalin.Dralevo.Rtsp.Common.Responses;

/// <summary>
/// The reason phrase is not stored; it is written from the status code's attribute.
/// </summary>
public record StatusLine(RtspVersion Version, StatusCode StatusCode) : FirstLine;
