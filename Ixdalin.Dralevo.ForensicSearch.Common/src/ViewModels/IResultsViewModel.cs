namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

/// <summary>View model for results pane</summary>
public interface IResultsViewModel
{
    /// <summary>True if pane is open</summary>
    bool IsActive { get; set; }

    /// <summary>Progress of search in percentage</summary>
    double Progress { get; set; }

    /// <summary>True if there are events to filter, open details with</summary>
    bool HasEvents { get; }
}
