/*
 * Formats colors as #RRGGBB hex, dropping alpha; R=255, G=8, B=0 gives #FF0800.
 */
using System.Drawing;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Extensions;

public static class ColorExtensions
{
    public static string ToHexString(this Color color) =>
        $"#{color.R:X2}{color.G:X2}{color.B:X2}";
}
