using Ixdalin.Dralevo.ForensicSearch.Common.Models;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Services;

/// <summary>Service that runs queries on the forensic search server role</summary>
/// <remarks>
/// A query ends with <see cref="OperationCanceledException" /> when cancelled and with
/// <see cref="Exceptions.ServerException" /> when the server reports errors. Callbacks are called on the
/// caller's synchronization context, as they update bound view models.
/// </remarks>
public interface IQueryService
{
    /// <summary>Cancels the running query, if any</summary>
    void CancelQuery();

    /// <summary>Searches the observation database for events whose objects have the selected attributes</summary>
    /// <param name="queryData">Query data to search with</param>
    /// <param name="onProgress">Called when the progress changes</param>
    /// <returns>Events found</returns>
    Task<IReadOnlyCollection<IvaEvent>> GetIvaEventsAsync(DatabaseAttributeQueryData queryData, Action<ProgressEvent> onProgress);

    /// <summary>Searches the recordings for events that trigger the configured rules</summary>
    /// <param name="queryData">Query data to search with</param>
    /// <param name="onIntermediateEvents">Called with each batch of events found while the search runs</param>
    /// <param name="onProgress">Called when the progress changes</param>
    /// <returns>All events found</returns>
    Task<IReadOnlyCollection<IvaEvent>> GetIvaEventsAsync(ForensicIvaQueryData queryData,
        Action<IEnumerable<IvaEvent>> onIntermediateEvents, Action<ProgressEvent> onProgress);

    /// <summary>Retrieves the VCA configurations of cameras</summary>
    /// <param name="queryData">Query data naming the cameras and the time range</param>
    /// <param name="onProgress">Called when the progress changes</param>
    /// <returns>Cameras with their configurations</returns>
    Task<IEnumerable<CameraAndConfig>> GetConfigsAsync(ForensicConfigQueryData queryData, Action<ProgressEvent> onProgress);

    /// <summary>Retrieves the attribute values stored for the cameras in the time range</summary>
    /// <param name="queryData">Query data to search with</param>
    /// <returns>Available attribute values per category</returns>
    Task<IDictionary<Category, IEnumerable<AttributeValue>>> GetAvailableAttributesAsync(DatabaseAvailableAttributeQueryData queryData);

    /// <summary>Retrieves the state of the server role</summary>
    /// <returns>Server state</returns>
    Task<ServerState> GetServerStateAsync();

    /// <summary>Checks which systems have a compatible version of the plugin role installed</summary>
    /// <param name="containers">Containers of the systems to check</param>
    /// <returns>For each container, true if it is compatible</returns>
    Task<Dictionary<Container, bool>> GetCompatibilities(List<Container> containers);
}
