using Genetec.Sdk;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common.Services;

/// <summary>Sets a bookmark in the host at the start of the event, named after its rule and object.</summary>
public sealed class GenetecBookmarkService(IEngine engine) : IBookmarkService
{
    /// <inheritdoc />
    public Bookmark AddBookmark(IvaEvent ivaEvent)
    {
        ArgumentNullException.ThrowIfNull(ivaEvent);
        var bookmark = new Bookmark(ivaEvent.Camera, ivaEvent.StartTime, ivaEvent.Rule, ivaEvent.DetectedObject?.Id);
        engine.AddBookmark(bookmark.Camera.Id, bookmark.Time, $"{bookmark.Rule.Name} ({bookmark.Rule.Type}), object {bookmark.ObjectId}");
        return bookmark;
    }
}
