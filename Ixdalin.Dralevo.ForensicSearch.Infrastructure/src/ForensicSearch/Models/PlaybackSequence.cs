namespace Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Models;

/// <summary>
/// One recorded sequence of the archive.
/// </summary>
public record PlaybackSequence(DateTime StartTimeUtc, DateTime EndTimeUtc);
