/*
 * Fixed set of manufacturer values; the private constructor limits instances to the static
 * properties.
 */
namespace Ixdalin.Dralevo.ForensicSearch.Common.Models;

public class Manufacturer
{
    private Manufacturer(string value)
    {
        Value = value;
    }

    /// <summary>
    /// Each read builds a new instance.
    /// </summary>
    public static Manufacturer Any => new(string.Empty);

    public static Manufacturer Ixdalin => new("Ixdalin");

    public string Value { get; private set; }
}
