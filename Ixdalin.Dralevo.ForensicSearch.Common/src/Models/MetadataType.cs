/*
 * Fixed set of metadata type identifiers, each wrapping a Guid; the private constructor limits
 * instances to the static properties.
 */
namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

public class MetadataType
{
    private MetadataType(Guid value)
    {
        Value = value;
    }

    public static MetadataType Any => new(Guid.Empty);

    /// <summary>
    /// Each read parses the Guid string again and returns a new instance.
    /// </summary>
    public static MetadataType Vcd => new(Guid.Parse("CF640C0F-7B5B-4207-BD47-D219A634619C"));

    public static MetadataType Onvif => new(Guid.Parse("B23F13AA-1F1D-4D87-865A-D1D706584504"));

    public Guid Value { get; private set; }
}
