using Ixdalin.Dralevo.ForensicSearch.Common.Models;

namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Interfaces;

/// <summary>
/// Runs the queries that carry query data (searches and database queries) and cancels them.
/// </summary>
public interface IQueryHandler
{
    /// <summary>Runs the query whose data, a <typeparamref name="TQueryData"/>, the client sent as JSON in <paramref name="filterData"/>.</summary>
    Task QueryReceivedAsync<TQueryData>(Source source, string? filterData);

    /// <summary>Cancels the running query with the source's message id.</summary>
    Task QueryCancelledAsync(Source source);
}
