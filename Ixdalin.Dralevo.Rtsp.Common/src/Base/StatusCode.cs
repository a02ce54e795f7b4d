/*
 * Lists RTSP response status codes with explicit values equal to the protocol numbers, so an
 * integer code casts straight to its member. Each named member carries its reason phrase through
 * the attribute, and reordering members changes no values.
 */
using Ixdalin.Dralevo.Rtsp.Common.Attributes;

namespace Ixdalin.Dralevo.Rtsp.Common.Base
{
    public enum StatusCode
    {
        /// <summary>
        /// Default value; it has no phrase attribute, so no reason text is attached to it.
        /// </summary>
        Unknown = 0,

        [RtspPropertyName("Switching Protocols")]
        SwitchingProtocols = 101,

        [RtspPropertyName("OK")]
        OK = 200,
        [RtspPropertyName("No Content")]
        NoContent = 204,

        [RtspPropertyName("Bad Request")]
        BadRequest = 400,
        [RtspPropertyName("Unauthorized")]
        Unauthorized = 401,
        [RtspPropertyName("Forbidden")]
        Forbidden = 403,
        [RtspPropertyName("Not Found")]
        NotFound = 404,
        [RtspPropertyName("Method Not Allowed")]
        MethodNotAllowed = 405,
        [RtspPropertyName("Parameter Not Understood")]
        ParameterNotUnderstood = 451,
        [RtspPropertyName("Session Not Found")]
        SessionNotFound = 454,
        /// <summary>
        /// The phrase is longer than the member name, so the member name cannot stand in for it.
        /// </summary>
        [RtspPropertyName("Method Not Valid in This State")]
        MethodNotValid = 455,
        [RtspPropertyName("Invalid Range")]
        InvalidRange = 457,
        [RtspPropertyName("Aggregate Operation Not Allowed")]
        AggregateOperationNotAllowed = 459,
        [RtspPropertyName("Unsupported Transport")]
        UnsupportedTransport = 461,

        [RtspPropertyName("Internal Server Error")]
        InternalServerError = 500,
        [RtspPropertyName("Not Implemented")]
        NotImplemented = 501,
        /// <summary>
        /// Phrase casing is kept exactly as written, unlike the title-case phrases above.
        /// </summary>
        [RtspPropertyName("RTSP Version not supported")]
        RtspVersionNotSupported = 505,
        [RtspPropertyName("Option not supported")]
        OptionNotSupported = 551,
    }
}
