namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// The state the server role reports.
/// </summary>
public enum ServerState
{
    /// <summary>The role accepts searches.</summary>
    Ok,

    /// <summary>The observation database is full.</summary>
    DatabaseFull,
}
