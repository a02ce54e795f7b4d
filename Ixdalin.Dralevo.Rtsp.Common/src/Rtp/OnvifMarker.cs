/*
 * Each flag is one bit of a byte's top nibble, so flags combine: cleanFlag | endFlag is 0xC0.
 */
using System;

namespace Ixdalin.Dralevo.Rtsp.Common.Rtp
{
    [Flags]
    public enum OnvifMarker
    {
        cleanFlag = 0x80,
        endFlag = 0x40,
        discontinuityFlag = 0x20,
        terminationFlag = 0x10
    }
}
