/*
 * Holds a chosen category with included and excluded attribute values; the parameterless form
 * starts at Category.Unknown with empty lists.
 */
namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

public record SelectedAttributes(

    Category Category,

    IReadOnlyCollection<AttributeValue> Included,

    IReadOnlyCollection<AttributeValue> Excluded

)
{
    public SelectedAttributes()
        : this(Category.Unknown, Array.Empty<AttributeValue>(), Array.Empty<AttributeValue>())
    {
    }

    /// <summary>
    /// Checks only Category against its default; the attribute lists are ignored.
    /// </summary>
    public bool HasAny => Category != default;

    public override string ToString() =>
        string.Format("Category: {0}, Included: {1}, Excluded: {2}", Category, string.Join(", ", Included), string.Join(", ", Excluded));
}
