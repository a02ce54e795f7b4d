/*
 * Turns one attribute key and its raw values into a filter item that the user can set to include
 * or exclude a value. The constructor looks the key up in a static table of presentation settings.
 * Keys missing from the table get an uncategorized group and no render location. It then builds a
 * read-only value list that drops "no" and "none", sorts the rest and puts an "any" entry first.
 * Both selections start on that entry, which counts as unset for IsIncluded and IsExcluded, and
 * Reset returns them to it. Equality depends only on the key and the value list, not on the
 * current selections.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Ixdalin.Dralevo.ForensicSearch.Common.Extensions;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;
public partial class AttributeItemViewModel : ObservableValidator
{
    /// <summary>
    /// Presentation settings for one key. Every field except Group has a default, so each table
    /// entry names only what differs.
    /// </summary>
    private sealed record AttributeDefinition(
        (string GroupKey, int GroupZOrder) Group,
        bool IsTopLevel = false,
        bool IsStringBased = false,
        bool IsIgnored = false,
        RenderLocation RenderLocation = RenderLocation.None,
        int ZOrder = 0,
        Color? OverrideColor = null,
        bool IsColor = false
    );

    /// <summary>
    /// Value of the sentinel entry placed first in Values; a selection holding it means no include
    /// or exclude filter is set.
    /// </summary>
    private const string DefaultValue = "any";

    /// <summary>
    /// The second element of each pair becomes GroupZOrder. Numbers repeat across groups: hair and
    /// license_plate both use 0, and DefaultGroup uses 99.
    /// </summary>
    private static readonly (string, int) NoneGroup = (string.Empty, 0);
    private static readonly (string, int) DefaultGroup = ("uncategorized", 99);
    private static readonly (string, int) AccessoryGroup = ("accessories", 3);
    private static readonly (string, int) BottomGroup = ("bottom", 2);
    private static readonly (string, int) HairGroup = ("hair", 0);
    private static readonly (string, int) TopGroup = ("top", 1);
    private static readonly (string, int) LicensePlateGroup = ("license_plate", 0);
    private static readonly (string, int) VehicleGroup = ("vehicle", 1);
    private static readonly (string, int) HazardGroup = ("hazard", 2);

    /// <summary>
    /// Values removed before sorting. The match is exact and case-sensitive, so "None" would stay
    /// in the list.
    /// </summary>
    private static readonly List<string> IgnoredValues = ["no", "none"];

    /// <summary>
    /// Lookup uses the dictionary's default string comparer, so a key must match exactly; any other
    /// key keeps the constructor's defaults.
    /// </summary>
    private static readonly Dictionary<string, AttributeDefinition> AttributeDefinitionMap = new()
       {
           { "gender", new AttributeDefinition(Group: NoneGroup, IsTopLevel: true, RenderLocation: RenderLocation.Base) },

           { "backpack", new AttributeDefinition(Group: AccessoryGroup, RenderLocation: RenderLocation.Beside) },
           { "backpack_color", new AttributeDefinition(Group: AccessoryGroup, RenderLocation: RenderLocation.Beside, IsColor: true) },
           { "bag", new AttributeDefinition(Group: AccessoryGroup, RenderLocation: RenderLocation.Beside, OverrideColor: Color.LightGray) },

           { "bottom_color", new AttributeDefinition(Group: BottomGroup, RenderLocation: RenderLocation.Bottom, IsColor: true) },
           { "bottom_type", new AttributeDefinition(Group: BottomGroup, RenderLocation: RenderLocation.Bottom) },

           { "glasses", new AttributeDefinition(Group: AccessoryGroup, RenderLocation: RenderLocation.Head, OverrideColor: Color.LightSkyBlue)},

           { "hair_color", new AttributeDefinition(Group: HairGroup, RenderLocation: RenderLocation.Hair, IsColor: true) },
           { "hair_length", new AttributeDefinition(Group: HairGroup, RenderLocation: RenderLocation.Hair) },

           { "hat_type", new AttributeDefinition(Group: AccessoryGroup, RenderLocation: RenderLocation.Head) },

           { "safety_vest", new AttributeDefinition(Group: AccessoryGroup, RenderLocation: RenderLocation.Top, ZOrder: 1, OverrideColor: Color.Yellow) },

           { "top_color", new AttributeDefinition(Group: TopGroup, RenderLocation: RenderLocation.Top, IsColor: true) },
           { "top_type", new AttributeDefinition(Group: TopGroup, RenderLocation: RenderLocation.Top) },

           { "object_color", new AttributeDefinition(Group: NoneGroup, IsIgnored: true, IsColor: true) },

           { "vehicle_type", new AttributeDefinition(Group: NoneGroup, IsTopLevel: true, RenderLocation: RenderLocation.Base) },

           { "hazard_identification_number", new AttributeDefinition(Group: HazardGroup, IsStringBased: true) },

           { "license_plate_number", new AttributeDefinition(Group: LicensePlateGroup, IsStringBased: true) },
           { "license_plate_type", new AttributeDefinition(Group: LicensePlateGroup) },
           { "license_plate_country_code", new AttributeDefinition(Group: LicensePlateGroup, IsStringBased: true) },
           { "license_plate_issuing_entity", new AttributeDefinition(Group: LicensePlateGroup, IsStringBased: true) },

           { "vehicle_brand", new AttributeDefinition(Group: VehicleGroup, IsStringBased: true) },
           { "vehicle_color", new AttributeDefinition(Group: VehicleGroup, RenderLocation: RenderLocation.Base, IsColor: true) },
           { "vehicle_model", new AttributeDefinition(Group: VehicleGroup, IsStringBased: true) },
       };

    private readonly Color? overrideColor;

    public AttributeItemViewModel(string key, IEnumerable<AttributeValue> values)
    {
        // Defaults are assigned first so that an unknown key still gets a complete, uncategorized
        // configuration.
        Group = DefaultGroup;
        IsTopLevel = false;
        IsStringBased = false;
        IsIgnored = false;
        RenderLocation = RenderLocation.None;
        ZOrder = 0;
        overrideColor = null;
        IsColor = false;

        if (AttributeDefinitionMap.TryGetValue(key, out var definition))
        {
            Group = definition.Group;
            IsTopLevel = definition.IsTopLevel;
            IsStringBased = definition.IsStringBased;
            IsIgnored = definition.IsIgnored;
            RenderLocation = definition.RenderLocation;
            ZOrder = definition.ZOrder;
            overrideColor = definition.OverrideColor;
            IsColor = definition.IsColor;
        }

        Key = key;
        // Example: raw values "red", "none", "blue" become "any", "blue", "red". Prepend runs
        // after OrderBy, so "any" stays first whatever the sort gives. Duplicates are not removed,
        // and the "any" entry is built without the IsColor flag.
        Values = values
            .Where(a => !IgnoredValues.Contains(a.Value))
            .Select(a => new AttributeValueViewModel(a.Key, a.Value, IsColor))
            .OrderBy(a => a.Value)
            .Prepend(new AttributeValueViewModel(key, DefaultValue))
            .ToList()
            .AsReadOnly();

        // Setting the backing fields, not the generated properties, avoids change notifications
        // while the object is still being constructed.
        includedValue = Values.First();
        excludedValue = Values.First();
    }

    public string Key { get; }

    public string DisplayKey => Key.ToAttributeDisplayName();

    public (string GroupKey, int GroupZOrder) Group { get; }

    public bool IsTopLevel { get; }

    public bool IsStringBased { get; }

    public bool IsIgnored { get; }

    public RenderLocation RenderLocation { get; }

    public int ZOrder { get; }

    public Color? OverrideColor => overrideColor;

    public bool IsColor { get; }

    /// <summary>
    /// Also true when IncludedValue is null, because null?.Value is null and differs from "any".
    /// </summary>
    public bool IsIncluded => IncludedValue?.Value != DefaultValue;

    public bool IsExcluded => ExcludedValue?.Value != DefaultValue;

    public System.Collections.ObjectModel.ReadOnlyCollection<AttributeValueViewModel> Values { get; }

    /// <summary>
    /// The generated IncludedValue property also raises a change for IsIncluded, and the
    /// CustomValidation attribute ties it to the shared validator below.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsIncluded))]
    [System.ComponentModel.DataAnnotations.CustomValidation(typeof(AttributeItemViewModel), nameof(ValidateIncludedAndExcludedValue))]
    private AttributeValueViewModel includedValue;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsExcluded))]
    [System.ComponentModel.DataAnnotations.CustomValidation(typeof(AttributeItemViewModel), nameof(ValidateIncludedAndExcludedValue))]
    private AttributeValueViewModel excludedValue;

    /// <summary>
    /// Both selections are read from context.ObjectInstance, not from obj, so the same rules apply
    /// whichever property triggers the check. Checks run in order: included value in Values,
    /// excluded value in Values, then no shared non-default value. Example: include "red" with
    /// exclude "red" fails, while "any" for both passes. A null selection skips the checks that
    /// involve it.
    /// </summary>
    public static System.ComponentModel.DataAnnotations.ValidationResult? ValidateIncludedAndExcludedValue(object? obj, System.ComponentModel.DataAnnotations.ValidationContext? context)
    {
        Ixdalin.Dralevo.Common.Exceptions.ArgumentNullHelper.ThrowIfNull(context, nameof(context));

        // The cast throws if the validator is attached to a member of a different type.
        var item = (AttributeItemViewModel)context.ObjectInstance;

        if (item.IncludedValue is not null && !item.Values.Contains(item.IncludedValue))
        {
            return new System.ComponentModel.DataAnnotations.ValidationResult("Included value is not found in the value list");
        }

        if (item.ExcludedValue is not null && !item.Values.Contains(item.ExcludedValue))
        {
            return new System.ComponentModel.DataAnnotations.ValidationResult("Excluded value is not found in the value list");
        }

        // Comparing against Values.First() exempts the "any" entry, so leaving both selections
        // unset stays valid.
        if (item.IncludedValue is not null && item.ExcludedValue is not null && item.IncludedValue == item.ExcludedValue && item.IncludedValue != item.Values.First() && item.ExcludedValue != item.Values.First())
        {
            return new System.ComponentModel.DataAnnotations.ValidationResult("Included value and excluded value are assigned to the same undefault value");
        }

        return System.ComponentModel.DataAnnotations.ValidationResult.Success;
    }

    /// <summary>
    /// Goes through the generated setters, so IsIncluded and IsExcluded notifications fire whenever
    /// a selection actually changes.
    /// </summary>
    public void Reset()
    {
        IncludedValue = Values.First();
        ExcludedValue = Values.First();
    }

    /// <summary>
    /// Builds a top-level item that holds only the "any" entry. Other categories use the category
    /// name as the key; unless that name appears in the table, the item gets the uncategorized
    /// defaults.
    /// </summary>
    public static AttributeItemViewModel GetDefaultTopLevel(Category category)
        => category switch
        {
            Category.Person => new AttributeItemViewModel("gender", []),
            Category.Vehicle => new AttributeItemViewModel("vehicle_type", []),
            _ => new AttributeItemViewModel(category.ToString(), []),
        };

    /// <summary>
    /// The selections are ignored, so two items with the same key and values but different choices
    /// compare equal. GetHashCode matches this by hashing the key and then each value in order.
    /// </summary>
    public override bool Equals(object? obj)
        => obj is AttributeItemViewModel item &&
            Key == item.Key &&
            Values.SequenceEqual(item.Values);

    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(Key);
        foreach (var value in Values)
        {
            hash.Add(value);
        }
        return hash.ToHashCode();
    }
}
