using Ixdalin.Dralevo.ForensicSearch.Common.Models;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Services;

/// <inheritdoc cref="IDatabaseConnection" />
public interface IObservationDatabaseConnection : IDatabaseConnection
{
    /// <summary>True if the database has violated its MaximumSize</summary>
    bool IsFull { get; }

    /// <summary>Retrieves observations from the database using the specified query data</summary>
    /// <param name="data">Query data to use for search</param>
    /// <param name="ct">Cancellation token that can cancel this action</param>
    /// <returns>Search results</returns>
    Task<IEnumerable<Observation>> GetObservationsAsync(
        DatabaseAttributeQueryData data,
        CancellationToken ct = default);

    /// <summary>Adds or updates information about an observation in the database</summary>
    /// <param name="observation">The observation to add or update</param>
    /// <returns>Added or updated id of the observation</returns>
    Task<int> AddOrUpdateObservationAsync(Observation observation);
    
    /// <summary>Retrieves available attributes from the database using the specified query data</summary>
    /// <param name="data">Query data to use for search</param>
    /// <param name="ct">Cancellation token that can cancel this action</param>
    /// <returns>Available attribute categories with list of available attribute values as Tag Id and Generation Id</returns>
    Task<IDictionary<Category, IEnumerable<AttributeValue>>> GetAvailableAttributesAsync(
        DatabaseAvailableAttributeQueryData data,
        CancellationToken ct = default);
}
