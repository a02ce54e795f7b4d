using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Services;

/// <summary>
/// The connection to the host's LPR ingestion service, registered for <see cref="ILprIngestionConnection"/> and
/// <see cref="IRestConnection"/> (one instance). It holds the LPR configuration the role pushes into it: the saved
/// one when the role is loaded (ServerPlugin.ConfigureRole) and each remote change of the role's configuration
/// (ServerPlugin.EngineOnEntitiesInvalidated), which may clear it.
/// </summary>
internal sealed class GenetecLprIngestionConnection(ILogger<GenetecLprIngestionConnection> logger) : ILprIngestionConnection
{
    private LprConfig lprConfig = null!;

    /// <summary>Null until a configuration with LPR settings is pushed.</summary>
    public LprConfig LprConfig
    {
        get => this.lprConfig;
        set
        {
            this.lprConfig = value;
            logger.LogInformation("LPR configuration set: {LprConfig}", value);
        }
    }

    /// <summary>Nothing in the role posts LPR observations.</summary>
    public Task<HttpResponseMessage> PostOrUpdateLprObservationAsync((Guid CameraGuid, uint ObjectId) objectIdentifier, Observation lprObservation) =>
        throw new NotSupportedException("Nothing in the role posts LPR observations");

    /// <summary>Nothing in the role calls it: LprConfigHandler checks a configuration itself.</summary>
    public Task<HttpResponseMessage> ValidateConnectionAsync(string connectionString) =>
        throw new NotSupportedException("Nothing in the role validates a REST connection this way");
}
