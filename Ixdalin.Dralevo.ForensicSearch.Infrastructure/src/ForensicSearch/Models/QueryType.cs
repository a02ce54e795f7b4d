namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Models;

/// <summary>
/// The report query type the role's answers carry.
/// </summary>
public enum QueryType
{
    VmsForensicSearch,
}
