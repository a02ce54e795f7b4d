/*
 * Holds a bounding box as four doubles that are set once in the constructor, and gives it value
 * equality: boxes with equal Left, Top, Width and Height compare equal and hash alike.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels
{
    /// <summary>
    /// Class holding data for bounding-boxes.
    /// </summary>
    public class BoundingBoxViewModel : ObservableObject
    {
        public BoundingBoxViewModel(double left, double top, double width, double height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Left margin of bounding-box.
        /// </summary>
        public double Left { get; }

        /// <summary>
        /// Top margin of bounding-box.
        /// </summary>
        public double Top { get; }

        /// <summary>
        /// Width of bounding-box.
        /// </summary>
        public double Width { get; }

        /// <summary>
        /// Height of bounding-box.
        /// </summary>
        public double Height { get; }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            // Uses exact double comparison, so boxes that differ only by rounding are unequal, and
            // a NaN field makes a box unequal even to itself.
            return obj is BoundingBoxViewModel model &&
                   Left == model.Left &&
                   Top == model.Top &&
                   Width == model.Width &&
                   Height == model.Height;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Folds the four field hashes in the same order Equals checks them, multiplying the
            // running value before each addition, so swapping Left and Top usually changes the
            // hash.
            int hashCode = 1636396453;
            hashCode = hashCode * -1521134295 + Left.GetHashCode();
            hashCode = hashCode * -1521134295 + Top.GetHashCode();
            hashCode = hashCode * -1521134295 + Width.GetHashCode();
            hashCode = hashCode * -1521134295 + Height.GetHashCode();
            return hashCode;
        }
    }
}
