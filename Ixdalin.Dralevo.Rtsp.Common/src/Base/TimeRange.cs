/*
 * Holds a start time and an optional end time, which defaults to null.
 */
using System;

namespace Ixdalin.Dralevo.Rtsp.Common.Base
{
    public record TimeRange (DateTime StartUtc, DateTime? EndUtc = null);
}
