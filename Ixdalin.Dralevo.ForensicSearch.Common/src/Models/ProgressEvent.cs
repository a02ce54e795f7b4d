namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// The progress of a running query, as reported to the caller's progress callback.
/// </summary>
/// <param name="Progress">The fraction done, from 0 to 1.</param>
public record ProgressEvent(double Progress);
