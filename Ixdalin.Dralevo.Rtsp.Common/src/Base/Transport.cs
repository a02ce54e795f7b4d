/*
 * Transport settings: a specifier, a delivery string and byte-sized interleaved start and end
 * values.
 */
namespace Ixdalin.Dralevo.Rtsp.Common.Base
{
    public record Transport (
        string Specifier,
        string Delivery,
        byte InterleavedStart,
        byte InterleavedEnd);
}
