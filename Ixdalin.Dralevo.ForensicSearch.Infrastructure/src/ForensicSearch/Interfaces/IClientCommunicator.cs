using Ixdalin.Dralevo.ForensicSearch.Common.Models;

namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Interfaces;

/// <summary>
/// Answers the client that sent a query (identified by its <see cref="Source"/>): results,
/// completion and errors, and the role's version, state and the polled progress of a search.
/// </summary>
public interface IClientCommunicator
{
    /// <summary>Sends one result; the query stays open until SendFinished or SendError.</summary>
    void SendResult(Source source, object result);

    /// <summary>Keeps a result of a running search for the next poll of its query id.</summary>
    void AddIntermediateResult<T>(Source source, T result);

    /// <summary>Keeps the progress (0..1) of a running search for the next poll of its query id.</summary>
    void UpdateProgress(Source source, double progress);

    /// <summary>Completes the query successfully.</summary>
    void SendFinished(Source source);

    /// <summary>Completes the query as failed, with the error.</summary>
    void SendError(Source source, ErrorData errorData);

    /// <summary>Answers the role's PluginConfig (versions) and completes the query.</summary>
    void SendVersionData(Source source);

    /// <summary>Answers the role's ServerState and completes the query.</summary>
    void SendState(Source source);

    /// <summary>Answers what was kept for the search with query id <paramref name="queryId"/> and completes the query.</summary>
    void SendPollingData(Source source, Guid queryId);
}
