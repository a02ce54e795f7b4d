using Ixdalin.Dralevo.ForensicSearch.Common.Translation;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Extensions;

/// <summary>
/// String extensions
/// </summary>
public static class StringExtensions
{
    /// <summary>
    /// Translate an attribute key or value, such as "backpack_color", through its "Attribute_" string
    /// </summary>
    /// <param name="name">Attribute key or value</param>
    /// <returns>The translated text, or <paramref name="name"/> itself when there is none</returns>
    public static string ToAttributeDisplayName(this string name)
    {
        ArgumentNullException.ThrowIfNull(name);

        return Strings.ResourceManager.GetString("Attribute_" + name, Strings.Culture) ?? name;
    }
}
