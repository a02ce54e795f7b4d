/*
 * Composes a message from first line, header and body, with record value equality.
 */
namespace Ixdalin.Dralevo.Rtsp.Common.Base
{
    public abstract record Message(FirstLine FirstLine, Header Header, Body Body);
}
