/*
 * Takes whole messages to send through one method, whatever their concrete record type.
 */
using Ixdalin.Dralevo.Rtsp.Common.Base;

namespace Ixdalin.Dralevo.Rtsp.Common
{
    public interface IRtspSink 
    {
        void Send(Message message);
    }
}
