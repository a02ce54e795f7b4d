// Stand-in of the host SDK (Genetec.Sdk): one result a plug-in sends for a query, and what the client gets when the
// query has completed.
using System.Data;

namespace Genetec.Sdk.Queries;

public sealed class ReportQueryResults
{
    public Guid QuerySource { get; set; }

    public DataSet? Results { get; set; }

    public ReportQueryType ReportQueryType { get; set; }

    public bool Succeeded { get; set; }

    public Guid ResultSource { get; set; }

    public QueryResultError? Error { get; set; }

    public bool WaitForCompletion { get; set; }
}

/// <summary>The error part of a result; the project sends it empty.</summary>
public sealed class QueryResultError
{
}

/// <summary>What EndQuery returns: the rows and the completion.</summary>
public sealed class QueryCompletedEventArgs : EventArgs
{
    internal QueryCompletedEventArgs(DataTable data, bool success, ReportError error, string? errorDetails)
    {
        this.Data = data;
        this.Success = success;
        this.Error = error;
        this.ErrorDetails = errorDetails;
    }

    /// <summary>The rows of all tables of all results, in the order they came.</summary>
    public DataTable Data { get; }

    /// <summary>The completion's flag, error and text (SendQueryCompleted).</summary>
    public bool Success { get; }

    public ReportError Error { get; }

    public string? ErrorDetails { get; }
}
