namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

/// <summary>
/// The object an event was detected on. Equality covers id, box, category and the attributes in
/// order, so an object read back from JSON equals the one sent.
/// </summary>
/// <param name="Id">The object's id.</param>
/// <param name="BoundingBox">The box around the object.</param>
/// <param name="Category">The object's category, if known.</param>
/// <param name="Attributes">The object's attribute values.</param>
public record DetectedObject(uint Id, BoundingBox BoundingBox, Category? Category, IReadOnlyCollection<AttributeValue> Attributes)
{
    public virtual bool Equals(DetectedObject? other) =>
        other is not null
        && Id == other.Id
        && BoundingBox == other.BoundingBox
        && Category == other.Category
        && Attributes.SequenceEqual(other.Attributes);

    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(Id);
        hash.Add(BoundingBox);
        hash.Add(Category);
        foreach (var attribute in Attributes)
        {
            hash.Add(attribute);
        }

        return hash.ToHashCode();
    }
}
