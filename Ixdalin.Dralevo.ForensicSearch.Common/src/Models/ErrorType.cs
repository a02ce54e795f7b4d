namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// The kind of error the server reports for a search.
/// </summary>
public enum ErrorType
{
    /// <summary>The search failed.</summary>
    SearchError,

    /// <summary>The forensic search server could not be reached.</summary>
    FssNotReachable,

    /// <summary>The archive holds no data to search.</summary>
    MissingData,
}
