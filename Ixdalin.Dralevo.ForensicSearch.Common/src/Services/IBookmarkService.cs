using Ixdalin.Dralevo.ForensicSearch.Common.Models;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Services;

/// <summary>Service that sets bookmarks in the video-management system</summary>
public interface IBookmarkService
{
    /// <summary>Sets a bookmark on an event</summary>
    /// <param name="ivaEvent">Event to bookmark</param>
    /// <returns>Bookmark set</returns>
    Bookmark AddBookmark(IvaEvent ivaEvent);
}
