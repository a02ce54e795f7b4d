namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// A bookmark set on an event.
/// </summary>
/// <param name="Camera">The camera of the event.</param>
/// <param name="Time">The bookmarked time.</param>
/// <param name="Rule">The rule the event triggered.</param>
/// <param name="ObjectId">The id of the detected object, if any.</param>
public record Bookmark(Camera Camera, DateTime Time, Rule Rule, uint? ObjectId);
