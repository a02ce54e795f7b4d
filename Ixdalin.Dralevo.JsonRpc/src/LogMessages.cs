/*
 * Source-generated logging extensions for JsonRpcClient's connect and disconnect messages, both at
 * Information level with event ids 0 and 1.
 */
using System;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.JsonRpc;

internal static partial class LogMessages
{
    [LoggerMessage(0, LogLevel.Information, "Connecting to `{uri}`")]
    public static partial void ConnectingTo(this ILogger logger, Uri uri);

    [LoggerMessage(1, LogLevel.Information, "Disconnecting Json RPC CLient from `{uri}`")]
    public static partial void DisconnectingFrom(this ILogger logger, Uri uri);
}
