/*
 * Holds a fixed box given by left, top, width and height, compared by value.
 */
namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

using CommunityToolkit.Mvvm.ComponentModel;

public class BoundingBoxViewModel : ObservableObject
{
    public BoundingBoxViewModel(float left, float top, float width, float height)
    {
        Left = left;
        Top = top;
        Width = width;
        Height = height;
    }

    public float Left { get; }
    public float Top { get; }
    public float Width { get; }
    public float Height { get; }

    /// <summary>
    /// Uses exact float comparison, so boxes differing by any rounding error are unequal, and a box
    /// containing NaN is not equal even to itself.
    /// </summary>
    public override bool Equals(object? obj) => obj is BoundingBoxViewModel model &&
               Left == model.Left &&
               Top == model.Top &&
               Width == model.Width &&
               Height == model.Height;

    /// <summary>
    /// Hashes the same four fields that Equals compares, so equal boxes always produce the same
    /// hash.
    /// </summary>
    public override int GetHashCode()
    {
        int hashCode = 1636396453;
        hashCode = hashCode * -1521134295 + Left.GetHashCode();
        hashCode = hashCode * -1521134295 + Top.GetHashCode();
        hashCode = hashCode * -1521134295 + Width.GetHashCode();
        hashCode = hashCode * -1521134295 + Height.GetHashCode();
        return hashCode;
    }
}
