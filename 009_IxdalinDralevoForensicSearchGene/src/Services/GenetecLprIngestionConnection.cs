using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Services;

/// <summary>
/// The connection to the LPR ingestion service. So far it only holds the LPR configuration the
/// role pushes into it (saved configuration, remote changes); posting observations and validating
/// a connection come with the LPR work and throw until then.
/// </summary>
internal sealed class GenetecLprIngestionConnection : ILprIngestionConnection
{
    public LprConfig LprConfig { get; set; } = null!;

    public Task<HttpResponseMessage> PostOrUpdateLprObservationAsync((Guid CameraGuid, uint ObjectId) objectIdentifier, Observation lprObservation) =>
        throw new NotSupportedException("Posting LPR observations is not written yet");

    public Task<HttpResponseMessage> ValidateConnectionAsync(string connectionString) =>
        throw new NotSupportedException("Validating the LPR connection is not written yet");
}
