namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

/// <summary>View model for selecting the cameras to search (older single-page layout)</summary>
public interface ICameraSelectionViewModel
{
}
