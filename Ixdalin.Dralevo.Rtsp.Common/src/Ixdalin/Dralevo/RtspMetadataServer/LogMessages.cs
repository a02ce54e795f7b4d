/*
 * Declares partial logging extension methods whose bodies the Microsoft.Extensions.Logging source
 * generator produces.
 */
using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.RtspMetadataServer;
internal static partial class LogMessages
{
    /// <summary>
    /// The {Header} placeholder is filled by name from the header parameter.
    /// </summary>
    [LoggerMessage(0, LogLevel.Information, "Unexpected header: {Header}")]
    public static partial void RtspSerializerUnexpectedHeader(this ILogger logger, string header);
}
