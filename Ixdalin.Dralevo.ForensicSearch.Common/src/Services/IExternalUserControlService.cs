using Ixdalin.Dralevo.ForensicSearch.Common.Wrapper;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Services;

/// <summary>Service that provides controls of the host application</summary>
public interface IExternalUserControlService
{
    /// <summary>Gets a video player of the host application</summary>
    /// <returns>Media player</returns>
    MediaPlayer GetMediaPlayer();
}
