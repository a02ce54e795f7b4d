using System.Net.Http;

using Ixdalin.Dralevo.ForensicSearch.Common.Models;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Services;

/// <summary>Connection to send LPR observations via REST</summary>
public interface ILprIngestionConnection : IRestConnection
{
    /// <summary>Posts or updates LPR observation</summary>
    /// <param name="objectIdentifier">Unique identifier for the observation</param>
    /// <param name="lprObservation">LPR observation information</param>
    /// <returns>Response from posting the observation</returns>
    /// <exception cref="ArgumentNullException">If lprObservation is null</exception>
    Task<HttpResponseMessage> PostOrUpdateLprObservationAsync(
        (Guid CameraGuid, uint ObjectId) objectIdentifier,
        Observation lprObservation);

    /// <summary>LPR configuration to be consumed</summary>
    LprConfig LprConfig { get; set; }
}
