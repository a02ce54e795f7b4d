namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// A 2d point with horizontal and vertical coordinates.
/// </summary>
/// <param name="X">The x coordinate.</param>
/// <param name="Y">The y coordinate.</param>
public record Point(float X, float Y);
