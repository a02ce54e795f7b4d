using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.FssClient;

namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Interfaces;

/// <summary>
/// Runs a search of the given type on the forensic search server and answers the client.
/// </summary>
public interface ISearchHandler
{
    Task SearchAsync(Source source, EnumSearchType type, QueryData data, CancellationToken cancellationToken);
}
