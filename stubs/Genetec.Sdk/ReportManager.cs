// Stand-in of the host SDK (Genetec.Sdk): the report manager of an engine. A client creates queries with it and
// cancels them; the plug-in sends its results and the completion of a query through it, and the host carries them
// back to the client that sent the query (see HostSystem).
using Genetec.Sdk.Queries;
using Genetec.Sdk.Queries.Video;

namespace Genetec.Sdk;

public sealed class ReportManager
{
    private readonly Engine engine;

    internal ReportManager(Engine engine)
    {
        this.engine = engine;
    }

    /// <summary>
    /// Makes a query of this type for this engine; <see cref="ReportType.Custom"/> gives a <see cref="CustomQuery"/>.
    /// </summary>
    public ReportQuery CreateReportQuery(ReportType reportType) => reportType switch
    {
        ReportType.Custom => new CustomQuery(this.engine),
        ReportType.Thumbnail => new VideoThumbnailQuery(this.engine),
        ReportType.EntityConfiguration => new EntityConfigurationQuery(this.engine),
        _ => throw new ArgumentOutOfRangeException(nameof(reportType), reportType, "Unknown report type"),
    };

    /// <summary>
    /// Cancels a running query of this engine: it ends at once for the client (EndQuery throws
    /// OperationCanceledException) and the plug-in's OnQueryCancelled is called with its message id.
    /// Returns false when no query with this message id is running.
    /// </summary>
    public bool CancelQuery(int messageId) => this.engine.System.CancelQuery(messageId);

    /// <summary>Sends one result of the query with this message id to the client that sent it.</summary>
    public void SendQueryResult(int messageId, ReportQueryResults results)
    {
        ArgumentNullException.ThrowIfNull(results);
        this.engine.System.AddQueryResult(messageId, results);
    }

    /// <summary>Completes the query with this message id successfully.</summary>
    public void SendQueryCompleted(int messageId, Guid querySource, Guid pluginGuid) =>
        this.SendQueryCompleted(messageId, querySource, pluginGuid, true, ReportError.NoError, null);

    /// <summary>Completes the query with this message id; the client gets the flag, the error and its text.</summary>
    public void SendQueryCompleted(int messageId, Guid querySource, Guid pluginGuid, bool succeeded, ReportError error, string? errorDetails) =>
        this.engine.System.CompleteQuery(messageId, querySource, pluginGuid, succeeded, error, errorDetails);
}
