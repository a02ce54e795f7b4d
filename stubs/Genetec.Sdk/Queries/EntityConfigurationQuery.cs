// Stand-in of the host SDK (Genetec.Sdk): a query for the guids of the host's entities of some types, page by page.
using System.Data;

namespace Genetec.Sdk.Queries;

public sealed class EntityConfigurationQuery : ReportQuery
{
    internal EntityConfigurationQuery(Engine engine)
        : base(engine)
    {
    }

    /// <summary>The entity types asked for; the host holds no subtypes, so the bytes given with a type are not read.</summary>
    public Dictionary<EntityType, byte[]> EntityTypeFilter { get; } = [];

    /// <summary>The host holds every entity in full, so this changes nothing.</summary>
    public bool DownloadAllRelatedData { get; set; }

    /// <summary>The host answers only the types asked for, so this changes nothing.</summary>
    public bool StrictResults { get; set; }

    /// <summary>The page to return, counted from 1.</summary>
    public int Page { get; set; } = 1;

    /// <summary>
    /// Rows per page; 0 or less returns all. A page holds one row more than PageSize when more pages follow.
    /// </summary>
    public int PageSize { get; set; }

    private protected override (int MessageId, Task<QueryCompletedEventArgs> Completion) Start()
    {
        var guids = this.EntityTypeFilter.Keys
            .SelectMany(type => this.Engine.System.GetEntities(this.Engine, type))
            .Select(e => e.Guid);
        if (this.PageSize > 0)
        {
            guids = guids.Skip((this.Page - 1) * this.PageSize).Take(this.PageSize + 1);
        }

        var table = new DataTable();
        table.Columns.Add("Guid", typeof(Guid));
        foreach (var guid in guids)
        {
            table.Rows.Add(guid);
        }

        return (this.Engine.System.NextMessageId(), Task.FromResult(new QueryCompletedEventArgs(table, true, ReportError.NoError, null)));
    }
}
