/*
 * Defines a set of named locations, with None as zero, so a default RenderLocation means no
 * location.
 */
namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

public enum RenderLocation
{
    None = 0,

    /// <summary>
    /// Unnumbered members count up from None, so Base is 1 and Beside is 6.
    /// </summary>
    Base,

    Bottom,

    Top,

    Hair,

    Head,

    Beside
}
