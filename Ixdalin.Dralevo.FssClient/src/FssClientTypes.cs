/*
 * Records for the request, response and notification payloads of a search service, with each
 * search tied to the TransactionID from the Search.Create response that the cancel request and the
 * finished, result and status data carry.
 */
using System;
using System.Collections.ObjectModel;
using Ixdalin.Dralevo.JsonRpc;

namespace Ixdalin.Dralevo.FssClient;

[JsonRpcName("Search.Create")]
public record SearchCreateRequest(Uri RecordingUrl, DateTime StartTime, DateTime EndTime, EnumSearchType SearchType, RuleEngineScriptObj? RuleEngineScript = null);

public record SearchCreateResponse(ulong TransactionID);

[JsonRpcName("Search.Cancel")]
public record SearchCancelRequest(ulong TransactionID);

public record SearchCancelResponse();

public record SearchFinishedData(ulong TransactionID, ErrorObj? Error = null);

public record SearchResultData(ulong TransactionID, Collection<Result>? Results = null)
{
    /// <summary>
    /// Equality goes only by GetHashCode, so two instances match when their hashes match.
    /// </summary>
    public virtual bool Equals(SearchResultData? other) => GetHashCode() == other?.GetHashCode();

    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(TransactionID);
        // Null and empty Results add nothing to the hash, so both hash alike; otherwise element
        // order affects the hash.
        if (Results != null)
        {
            foreach (var result in Results)
            {
                hash.Add(result);
            }
        }
        return hash.ToHashCode();
    }
}

public record SearchStatusData(ulong TransactionID, double Progress, DateTime Position);

public record Result(IvaResult IvaResult, ConfigResult ConfigResult);

public record ErrorObj(SessionError Code, string Message);

public record RuleEngineScriptObj(string V1);
