/*
 * Pairs a detection id with its bounding box and compares instances by value. Two instances are
 * equal when both ids match and the boxes are equal under the default comparer.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels
{
    public class DetectedObjectViewModel : ObservableObject
    {
        public DetectedObjectViewModel(uint id, BoundingBoxViewModel boundingBox)
        {
            Id = id;

            BoundingBox = boundingBox;
        }

        public uint Id { get; }

        public BoundingBoxViewModel BoundingBox { get; }

        public override bool Equals(object? obj)
        {
            return obj is DetectedObjectViewModel model &&
                   Id == model.Id &&
                   EqualityComparer<BoundingBoxViewModel>.Default.Equals(BoundingBox, model.BoundingBox);
        }

        public override int GetHashCode()
        {
            // Combines the Id hash and the box hash with fixed multipliers, using the same two
            // fields as Equals so equal instances hash alike.
            int hashCode = -348496950;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<BoundingBoxViewModel>.Default.GetHashCode(BoundingBox);
            return hashCode;
        }
    }
}
