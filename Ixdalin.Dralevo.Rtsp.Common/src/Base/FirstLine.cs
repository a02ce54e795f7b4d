/*
 * An empty abstract record that Message takes as its first-line part.
 */
namespace Ixdalin.Dralevo.Rtsp.Common.Base
{
    public abstract record FirstLine
    {
    }
}
