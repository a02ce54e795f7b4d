/*
 * Holds a rectangle as its left and top edge plus its width and height.
 */
namespace Ixdalin.Dralevo.FssClient;

public record BoundingBox(
                           double Left,
                           double Top,
                           double Width,
                           double Height);
