/*
 * Exception type for RTSP failures, such as an unmapped method or the unsupported NPT value "now"
 * in these extensions; every constructor forwards to Exception, the serialization one included.
 */
using System;
using System.Runtime.Serialization;

namespace Ixdalin.Dralevo.Rtsp.Common.Exceptions
{
    public class RtspException : Exception
    {
        public RtspException()
            : base()
        {
        }

        public RtspException(string message)
            : base(message)
        {
        }

        public RtspException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected RtspException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
