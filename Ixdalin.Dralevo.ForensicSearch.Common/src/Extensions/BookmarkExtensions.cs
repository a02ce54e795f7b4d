using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Extensions;

/// <summary>
/// Bookmark extensions
/// </summary>
public static class BookmarkExtensions
{
    /// <summary>
    /// Create View Model corresponding to bookmark model
    /// </summary>
    /// <param name="m">The bookmark model</param>
    /// <returns>Bookmark view model</returns>
    public static BookmarkViewModel ToViewModel(this Bookmark m)
    {
        ArgumentNullException.ThrowIfNull(m);

        return new BookmarkViewModel(m.Camera.ToViewModel(), m.Time, m.Rule.ToViewModel(), m.ObjectId);
    }
}
