/*
 * Maps each listed RTSP method value to the request record type that represents it.
 */
using System;
using Ixdalin.Dralevo.Rtsp.Common.Base;
using Ixdalin.Dralevo.Rtsp.Common.Exceptions;
using Ixdalin.Dralevo.Rtsp.Common.Requests;

namespace Ixdalin.Dralevo.Rtsp.Common.Extensions
{
    public static class RtspMethodExtension
    {        
        /// <summary>
        /// Eleven methods are mapped; any other value, including an undefined enum value, throws
        /// RtspException instead of returning null.
        /// </summary>
        public static Type ToRequestType(this RtspMethod method) => method switch
        {
            RtspMethod.DESCRIBE => typeof(DescribeRequest),
            RtspMethod.ANNOUNCE => typeof(AnnounceRequest),
            RtspMethod.GET_PARAMETER => typeof(GetParameterRequest),
            RtspMethod.OPTIONS => typeof(OptionsRequest),
            RtspMethod.PAUSE => typeof(PauseRequest),
            RtspMethod.PLAY => typeof(PlayRequest),
            RtspMethod.RECORD => typeof(RecordRequest),
            RtspMethod.REDIRECT => typeof(RedirectRequest),
            RtspMethod.SETUP => typeof(SetupRequest),
            RtspMethod.SET_PARAMETER => typeof(SetParameterRequest),
            RtspMethod.TEARDOWN => typeof(TeardownRequest),
            _ => throw new RtspException("No type associated")
        };
    }
}
