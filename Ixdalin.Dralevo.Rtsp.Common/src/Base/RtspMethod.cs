/*
 * Lists RTSP request methods, with a separate member for unrecognised ones.
 */
namespace Ixdalin.Dralevo.Rtsp.Common.Base
{
    public enum RtspMethod
    {
        /// <summary>
        /// Implicitly 0, so default(RtspMethod) is DESCRIBE rather than Unknown.
        /// </summary>
        DESCRIBE,
        ANNOUNCE,
        GET_PARAMETER,
        OPTIONS,
        PAUSE,
        PLAY,
        RECORD,
        REDIRECT,
        SETUP,
        SET_PARAMETER,
        TEARDOWN,
        PLAY_NOTIFY,
        Unknown = 0xFFFF,
    }
}
