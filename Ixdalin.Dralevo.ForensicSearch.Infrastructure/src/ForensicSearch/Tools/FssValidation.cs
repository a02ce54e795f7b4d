using System.Net;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Tools;

/// <summary>
/// Checks the port of the forensic search server before a search connects to it.
/// </summary>
public static class FssValidation
{
    /// <summary>Gets or sets the logger; it discards everything until set.</summary>
    public static ILogger Logger { get; set; } = NullLogger.Instance;

    /// <summary>Throws when <paramref name="port"/> is no TCP port a server can listen on.</summary>
    /// <exception cref="ArgumentOutOfRangeException">The port is outside 1..65535.</exception>
    public static void ValidateFssOnPortOrThrow(int port)
    {
        if (port <= IPEndPoint.MinPort || port > IPEndPoint.MaxPort)
        {
            Logger.LogError("FSS port {Port} is not a valid port", port);
            throw new ArgumentOutOfRangeException(nameof(port), port, "The FSS port must be between 1 and 65535");
        }
    }
}
