namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// A box around a detected object, in fractions of the image width and height.
/// </summary>
/// <param name="Left">The left edge.</param>
/// <param name="Top">The top edge.</param>
/// <param name="Width">The width.</param>
/// <param name="Height">The height.</param>
public record BoundingBox(float Left, float Top, float Width, float Height);
