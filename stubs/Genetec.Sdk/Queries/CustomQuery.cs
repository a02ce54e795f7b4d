// Stand-in of the host SDK (Genetec.Sdk): a custom report query. The host hands it to the loaded plug-in's
// OnQueryReceived; what the plug-in sends back through its ReportManager comes back to EndQuery.
namespace Genetec.Sdk.Queries;

public sealed class CustomQuery : ReportQuery
{
    internal CustomQuery(Engine engine)
        : base(engine)
    {
    }

    /// <summary>Which of the plug-in's custom reports is asked for.</summary>
    public Guid CustomReportId { get; set; }

    /// <summary>The report's parameters, as text the plug-in reads.</summary>
    public string? FilterData { get; set; }

    /// <summary>The entities (cameras) the query is about.</summary>
    public List<Guid> QueryEntities { get; } = [];

    private protected override (int MessageId, Task<QueryCompletedEventArgs> Completion) Start() =>
        this.Engine.System.SubmitCustomQuery(this.Engine, this);
}
