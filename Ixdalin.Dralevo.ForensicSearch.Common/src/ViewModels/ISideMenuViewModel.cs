namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

/// <summary>View model for side menu pane</summary>
public interface ISideMenuViewModel
{
    /// <summary>True if pane is open</summary>
    bool IsActive { get; set; }
}
