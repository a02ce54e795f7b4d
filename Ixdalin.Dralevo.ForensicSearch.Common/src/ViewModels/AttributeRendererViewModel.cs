/*
 * Turns a set of attribute items into layered shapes for drawing. Each layer is an outline and
 * fill pair with colors. The wrapped collection raises ItemPropertyChanged when any item changes,
 * and every such change rebuilds all five location lists and signals BaseItem. Included attributes
 * are sorted by ZOrder and split by RenderLocation, and in each location the first color attribute
 * tints the non-color items. BaseItem is computed on each read instead of being stored.
 */
namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

using Ixdalin.Dralevo.ForensicSearch.Common.Collections;
using Ixdalin.Dralevo.ForensicSearch.Common.Extensions;

using CommunityToolkit.Mvvm.ComponentModel;

public partial class AttributeRendererViewModel : ObservableObject
{
    public static readonly Color DefaultBaseColor = Color.Black;
    public static readonly Color DefaultRenderableColor = Color.LightGray;
    public static readonly Color LightStrokeColor = Color.FromArgb(200, 200, 200);
    public static readonly Color DarkStrokeColor = Color.FromArgb(100, 100, 100);

    private readonly TransitiveObservableCollection<AttributeItemViewModel> attributes;

    [ObservableProperty]
    private IEnumerable<Renderable> bottomItems = [];
    [ObservableProperty]
    private IEnumerable<Renderable> topItems = [];
    [ObservableProperty]
    private IEnumerable<Renderable> hairItems = [];
    [ObservableProperty]
    private IEnumerable<Renderable> headItems = [];
    [ObservableProperty]
    private IEnumerable<Renderable> besideItems = [];

    public AttributeRendererViewModel(IEnumerable<AttributeItemViewModel> attributes)
    {
        this.attributes = new TransitiveObservableCollection<AttributeItemViewModel>(attributes);
        // Runs the rebuild once before subscribing so the lists are filled from the start; the
        // handler ignores its sender and arguments, so placeholder values are enough.
        AttributeChanged(new(), new(string.Empty));
        this.attributes.ItemPropertyChanged += AttributeChanged;
    }

    ~AttributeRendererViewModel() => attributes.ItemPropertyChanged -= AttributeChanged;

    public Renderable BaseItem
    {
        get
        {
            var baseAttributes = attributes.Where(a => a.RenderLocation is RenderLocation.Base).ToList();
            // First throws if no non-color Base attribute exists, and this shape is taken whether
            // or not it is included; only the Base color must be included to count.
            var toRender = baseAttributes.Where(a => !a.IsColor).First();
            var baseColor = baseAttributes.Where(a => a.IsIncluded && a.IsColor).FirstOrDefault()?.IncludedValue;
            return CreateRenderable(toRender, baseColor?.Color ?? DefaultBaseColor);
        }
    }

    private void AttributeChanged(object? sender, PropertyChangedEventArgs e)
    {
        OnPropertyChanged(nameof(BaseItem));
        var included = attributes.Where(a => a.IsIncluded).OrderBy(a => a.ZOrder).ToList();
        BottomItems = CreateRenderables(included, RenderLocation.Bottom);
        TopItems = CreateRenderables(included, RenderLocation.Top);
        HairItems = CreateRenderables(included, RenderLocation.Hair);
        HeadItems = CreateRenderables(included, RenderLocation.Head);
        BesideItems = CreateRenderables(included, RenderLocation.Beside);
    }

    private static IEnumerable<Renderable> CreateRenderables(IList<AttributeItemViewModel> items, RenderLocation renderLocation)
    {
        var toRender = items.Where(a => a.RenderLocation == renderLocation).ToList();
        // Only the first color item in a location applies; with none included the location falls
        // back to LightGray.
        var locationColor = toRender.FirstOrDefault(a => a.IsColor)?.IncludedValue?.Color ?? DefaultRenderableColor;

        return [.. toRender.Where(a => !a.IsColor).Select(toRender => CreateRenderable(toRender, locationColor))];
    }

    private static Renderable CreateRenderable(AttributeItemViewModel item, Color color)
    {
        var value = item.IncludedValue;
        var fill = value?.Fill;
        // An item's own OverrideColor takes precedence over the location or base color.
        var overriddenColor = item.OverrideColor ?? color;
        var image = value?.Image;
        // GetBrightness is HSL lightness from 0 to 1, so the outline contrasts with the fill:
        // LightGray (211,211,211) gives about 0.83 and a dark stroke, while Black gives 0 and a
        // light stroke.
        Color strokeColor = overriddenColor.GetBrightness() > 0.5 ? DarkStrokeColor : LightStrokeColor;
        return new Renderable(image, strokeColor.ToHexString(), fill, overriddenColor.ToHexString());
    }
}

/// <summary>
/// StrokeGeometry and FillGeometry hold resource key strings from the value's Image and Fill, not
/// geometry data, and the colors are hex strings.
/// </summary>
public record Renderable(string StrokeGeometry, string StrokeColor, string FillGeometry, string FillColor);
