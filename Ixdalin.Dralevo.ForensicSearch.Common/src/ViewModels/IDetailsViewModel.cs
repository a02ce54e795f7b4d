namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

/// <summary>View model for details pane</summary>
public interface IDetailsViewModel
{
    /// <summary>True if pane is open</summary>
    bool IsActive { get; set; }
}
