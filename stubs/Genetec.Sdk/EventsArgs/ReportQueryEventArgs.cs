// Stand-in of the host SDK (Genetec.Sdk): the arguments with which the host hands a client's query, and its
// cancellation, to the plug-in.
using Genetec.Sdk.Queries;

namespace Genetec.Sdk.EventsArgs;

public sealed class ReportQueryReceivedEventArgs : EventArgs
{
    public ReportQueryReceivedEventArgs(int messageId, Guid querySource, ReportQuery query)
    {
        this.MessageId = messageId;
        this.QuerySource = querySource;
        this.Query = query;
    }

    /// <summary>Identifies the query in the plug-in's answers (ReportManager.SendQueryResult / SendQueryCompleted).</summary>
    public int MessageId { get; }

    /// <summary>The client that sent the query.</summary>
    public Guid QuerySource { get; }

    public ReportQuery Query { get; }
}

public sealed class ReportQueryCancelledEventArgs : EventArgs
{
    public ReportQueryCancelledEventArgs(int messageId)
    {
        this.MessageId = messageId;
    }

    public int MessageId { get; }
}
