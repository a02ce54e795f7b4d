namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

/// <summary>View model for the media player that plays the selected event</summary>
public interface IMediaPlayerViewModel
{
}
