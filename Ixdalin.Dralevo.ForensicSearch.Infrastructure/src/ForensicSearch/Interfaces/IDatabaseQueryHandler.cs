using Ixdalin.Dralevo.ForensicSearch.Common.Models;

namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Interfaces;

/// <summary>
/// Answers the database queries (DatabaseAvailableAttributeQueryData, DatabaseAttributeQueryData)
/// from the observation database. The query handler hands them here.
/// </summary>
public interface IDatabaseQueryHandler
{
    Task QueryReceivedAsync(Source source, IQueryData queryData, CancellationToken cancellationToken);
}
