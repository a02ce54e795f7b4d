/*
 * Holds one detected object's id, box, category and attributes, and compares instances by value.
 * When the attributes include a license plate number, the constructor replaces the given box with
 * an enlarged one. Equality and hashing both walk the attribute list in order, so two objects with
 * the same attributes in a different order are unequal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels
{
    public class DetectedObjectViewModel : ObservableObject
    {
        public DetectedObjectViewModel(uint id, BoundingBoxViewModel boundingBox, Models.Category? category,
            IReadOnlyCollection<AttributeItemViewModel> attributes)
        {
            Id = id;
            // Null is rejected up front, and the plate branch below reads the original box's
            // fields.
            BoundingBox = boundingBox ?? throw new ArgumentNullException(nameof(boundingBox));
            Category = category;
            Attributes = attributes;

            // Example: Left 0.5, Top 0.5, Width 0.02 and Height 0.02 give Left 0.46, Top 0.41,
            // Width 0.1 and Height 0.2. A Width of 0.06 would become 0.3 and be capped at 0.25,
            // and Left and Top are never allowed below 0.
            if (HasLPRAttributes())
            {
                // plate numbers should be marked more accurately
                BoundingBox = new BoundingBoxViewModel(
                    Math.Max(0, boundingBox.Left - boundingBox.Width * 2),
                    Math.Max(0, boundingBox.Top - boundingBox.Height * 4.5f),
                    Math.Min(0.25f, boundingBox.Width * 5),
                    Math.Min(0.25f, boundingBox.Height * 10));
            }
        }

        public uint Id { get; }
        public BoundingBoxViewModel BoundingBox { get; private set; }
        public Models.Category? Category { get; }
        public IReadOnlyCollection<AttributeItemViewModel> Attributes { get; }

        public bool HasLPRAttributes()
        {
            // A null attribute list counts as having no plate.
            return Attributes?.Any(a => a.Key == "license_plate_number") ?? false;
        }

        #region Equatable

        public override bool Equals(object obj)
        {
            if (obj is DetectedObjectViewModel other && Id == other.Id && EqualityComparer<BoundingBoxViewModel>.Default.Equals(BoundingBox, other.BoundingBox) && Category == other.Category)
            {
                if (Attributes is null && other.Attributes is null)
                {
                    return true;
                }
                // A null list and a non-null list are unequal.
                return Attributes is not null && other.Attributes is not null && Attributes.SequenceEqual(other.Attributes);
            }
            return false;
        }

        public override int GetHashCode()
        {
            HashCode hashCode = new HashCode();
            hashCode.Add(Id);
            hashCode.Add(BoundingBox);
            hashCode.Add(Category);
            if (Attributes != null)
            {
                foreach (var attribute in Attributes)
                {
                    hashCode.Add(attribute);
                }
            }
            return hashCode.ToHashCode();
        }
        #endregion
    }
}
