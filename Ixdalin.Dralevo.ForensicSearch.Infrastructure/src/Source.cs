namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// Where a query came from and where its answers go. Compared by value, so it can key the state
/// kept per query.
/// </summary>
/// <param name="MessageId">The host's id of the query message; answers are sent with it.</param>
/// <param name="QuerySource">The client that sent the query.</param>
/// <param name="PluginGuid">The role that answers.</param>
/// <param name="QueryId">The id of the query itself; a poll names it.</param>
public record Source(int MessageId, Guid QuerySource, Guid PluginGuid, Guid QueryId);
