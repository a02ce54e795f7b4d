/*
 * Identifies an RTSP session by its id, with an optional timeout.
 */
using System;

namespace Ixdalin.Dralevo.Rtsp.Common.Base
{
    public record Session (string Id, TimeSpan? Timeout = null);
}
