/*
 * Holds one key and value attribute choice. At construction it looks up related application
 * resources and stores only the keys of those that exist, so views can resolve them later.
 * Equality covers Key, Value and IsColor. ToColor maps a fixed set of color names to RGB values.
 */
namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

using System.Drawing;
using System.Windows;

using Ixdalin.Dralevo.ForensicSearch.Common.Extensions;

public sealed record AttributeValueViewModel
{
    public AttributeValueViewModel(string key, string value, bool isColor = false)
    {
        Key = key;
        Value = value;
        IsColor = isColor;

        // For key "hair" and value "red" the lookups are "hair_red", "hair_red_fill" and
        // "hair_red_icon"; without a running Application every lookup is null.
        var fillKeyPath = $"{key}_{value}";
        var fillColorKey = $"{fillKeyPath}_fill";
        var iconKeyPath = $"{fillKeyPath}_icon";
        var resourceFill = Application.Current?.TryFindResource(fillKeyPath);
        var resourceFillColor = Application.Current?.TryFindResource(fillColorKey);
        var resourceIcon = Application.Current?.TryFindResource(iconKeyPath);
        Image = resourceFill is not null ? fillKeyPath : null;
        Fill = resourceFillColor is not null ? fillColorKey : null;
        // Icon falls back from the icon resource to the fill resource key and then to "objects";
        // the check below replaces that with "any_icon" for value "any" even when a fill resource
        // exists.
        Icon = resourceIcon is not null ? iconKeyPath : resourceFill is not null ? fillKeyPath : "objects";
        if (resourceIcon is null && value is "any")
        {
            Icon = "any_icon";
        }
    }

    public string Key { get; }
    public string Value { get; }
    public bool IsColor { get; }
    public string DisplayKey => Key.ToAttributeDisplayName();
    public string DisplayValue => Value.ToAttributeDisplayName();

    public string? Image { get; }
    public string? Fill { get; }

    public string Icon { get; }

    public Color Color => ToColor(Value);

    public string DisplayColor => Color.ToHexString();

    /// <summary>
    /// The resolved resource keys are left out, so two values built under different resources still
    /// compare equal.
    /// </summary>
    public bool Equals(AttributeValueViewModel? other) =>
        other is not null &&
        Key == other.Key &&
        Value == other.Value &&
        IsColor == other.IsColor;

    public override int GetHashCode() => HashCode.Combine(Key, Value, IsColor);

    /// <summary>
    /// Names not listed yield default(Color), which is empty with all components zero, so an
    /// unknown color renders as transparent black.
    /// </summary>
    public static Color ToColor(string value) => value switch
    {
        "beige" => Color.FromArgb(232, 220, 202),
        "black" => Color.FromArgb(0, 0, 0),
        "blond" => Color.FromArgb(184, 139, 80),
        "blue" => Color.FromArgb(0, 0, 255),
        "brown" => Color.FromArgb(153, 102, 51),
        "gray" => Color.FromArgb(166, 166, 166),
        "green" => Color.FromArgb(0, 176, 80),
        "orange" => Color.FromArgb(255, 192, 0),
        "pink" => Color.FromArgb(255, 0, 255),
        "purple" => Color.FromArgb(153, 0, 255),
        "red" => Color.FromArgb(255, 0, 0),
        "white" => Color.FromArgb(255, 255, 255),
        "yellow" => Color.FromArgb(255, 255, 0),
        "silver" => Color.FromArgb(117, 117, 117),
        "dark_red" => Color.FromArgb(128, 0, 0),
        "light_red" => Color.FromArgb(203, 109, 81),
        "dark_blue" => Color.FromArgb(21, 27, 84),
        "light_blue" => Color.FromArgb(72, 138, 199),
        "dark_green" => Color.FromArgb(0, 66, 37),
        "light_green" => Color.FromArgb(137, 195, 92),
        "dark_yellow" => Color.FromArgb(234, 193, 23),
        "light_yellow" => Color.FromArgb(250, 248, 132),
        _ => default
    };
}
