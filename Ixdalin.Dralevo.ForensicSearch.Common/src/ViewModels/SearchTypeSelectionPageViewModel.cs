/*
 * Prepares the search-type page. On navigation it checks the server state and reloads the
 * available attributes by category when the attribute query data has changed. If the builder
 * already holds attributes, it restores them and forwards to the attribute page.
 * GetCategoriesAsync fills categorizedAttributeItems, and TopLevelAttributes, RestoreAttributes
 * and both attribute navigations read it, while attributeQueryData records which query data that
 * map came from. When config data can be built and the attributes feature is off, the page goes
 * straight to the config page, and leaving the page cancels the running query.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Dralevo.ForensicSearch.Common.Extensions;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.Common.Translation;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

#pragma warning disable CA1861

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

public partial class SearchTypeSelectionPageViewModel(
    ILogger<SearchTypeSelectionPageViewModel> logger,
    IOptions<AppSettings> options,
    INavigationService navigationService,
    IQueryService queryService,
    IQueryDataBuilder queryDataBuilder,
    IDialogService dialogService)
    : ObservableValidator, INavigationAware
{
    private readonly ILogger<SearchTypeSelectionPageViewModel> logger = logger;
    private readonly IOptions<AppSettings> options = options;
    private readonly INavigationService navigationService = navigationService;
    private readonly IQueryService queryService = queryService;
    private readonly IQueryDataBuilder queryDataBuilder = queryDataBuilder;
    private readonly IDialogService dialogService = dialogService;

    /// <summary>
    /// Filled only by GetCategoriesAsync. After a completed load, every list has at least one
    /// top-level item, because a default one is appended wherever the server supplied none.
    /// </summary>
    private readonly Dictionary<Category, List<AttributeItemViewModel>> categorizedAttributeItems = [];

    /// <summary>
    /// Null before the first load and after a cancelled one, so the next navigation sees a
    /// difference and loads again.
    /// </summary>
    private DatabaseAvailableAttributeQueryData? attributeQueryData;

    [ObservableProperty]
    private bool isLoading;

    /// <summary>
    /// ValidateAllProperties in CheckServerStateAsync runs ValidateServerState on this value, and
    /// the resulting errors are exposed through ValidationErrors.
    /// </summary>
    [ObservableProperty]
    [CustomValidation(typeof(SearchTypeSelectionPageViewModel), nameof(ValidateServerState))]
    private ServerState serverState;

    public IEnumerable<ValidationResult>? ValidationErrors => GetErrors();

    /// <summary>
    /// Categories whose list has no top-level item are left out. Each remaining category maps to
    /// its one top-level item.
    /// </summary>
    public Dictionary<Category, AttributeItemViewModel> TopLevelAttributes =>
        categorizedAttributeItems.Where(c => c.Value.Any(a => a.IsTopLevel))
            .ToDictionary(c => c.Key, c => c.Value.SingleOrDefault(v => v.IsTopLevel));

    /// <summary>
    /// Computed on every read with no backing field, so callers must raise the change notification
    /// themselves, as OnNavigatedToAsync does.
    /// </summary>
    public bool CanContinue =>
        queryDataBuilder.CanBuild<ForensicConfigQueryData>() &&
        queryDataBuilder.CanBuild<DatabaseAvailableAttributeQueryData>();

    public async Task OnNavigatedToAsync(object? args = null)
    {
        // Builder state may have changed on other pages since the last visit, so the binding is
        // refreshed before anything else runs.
        OnPropertyChanged(nameof(CanContinue));

        // With config data buildable and the attributes feature off, this page is skipped, and
        // neither the server check nor the attribute load runs.
        if (queryDataBuilder.CanBuild<ForensicConfigQueryData>() && !options.Value.FeatureManagement.FeatureAttributes)
        {
            logger.LogInformation("Attributes feature is disabled, navigate to config page");
            await navigationService.NavigateAsync<ConfigPageViewModel>().ConfigureAwait(true);
            return;
        }

        await CheckServerStateAsync().ConfigureAwait(true);

        if (queryDataBuilder.CanBuild<DatabaseAvailableAttributeQueryData>())
        {
            var newAttributeQueryData = queryDataBuilder.Build<DatabaseAvailableAttributeQueryData>();
            // Categories are reloaded only when the built query data differs from the last one
            // loaded. The field is cleared if the load is cancelled, so it only names data the
            // categories came from.
            if (newAttributeQueryData != attributeQueryData)
            {
                attributeQueryData = newAttributeQueryData;
                await GetCategoriesAsync(newAttributeQueryData).ConfigureAwait(true);
                // A cancelled load resets attributeQueryData to null and leaves the map
                // incomplete, so restoring and navigating are abandoned.
                if (attributeQueryData is null) return;
            }
        }

        // With no saved attributes, the user stays here to pick a search type.
        if (!queryDataBuilder.Attributes.HasAny) return;

        if (!RestoreAttributes())
        {
            logger.LogDebug("Attributes restore failed, skipping navigation to attribute page");
            return;
        }

        logger.LogDebug("Attributes are already set, navigate to attribute page");
        // RestoreAttributes returns true only when this category is a key of the map, so the
        // indexer below finds it.
        var category = queryDataBuilder.Attributes.Category;
        await navigationService
            .NavigateAsync<AttributePageViewModel>((category, categorizedAttributeItems[category]))
            .ConfigureAwait(true);
    }

    public Task OnNavigatedFromAsync(bool isBack = false)
    {
        // A cancelled attribute fetch ends in the OperationCanceledException handler of
        // GetCategoriesAsync, which clears attributeQueryData.
        queryService.CancelQuery();
        return Task.CompletedTask;
    }

    [RelayCommand]
    private async Task NavigateToCameraSelectionAsync()
    {
        await navigationService.NavigateAsync<CameraSelectionPageViewModel>().ConfigureAwait(true);
    }

    [RelayCommand]
    private async Task NavigateToAttributePageAsync(object[] parameters)
    {
        // Only the exact shape [Category, AttributeItemViewModel, AttributeValueViewModel] is
        // accepted, and anything else returns silently. The item is checked only for its type.
        if (!(parameters.Length == 3 && parameters[0] is Category category &&
              parameters[1] is AttributeItemViewModel && parameters[2] is AttributeValueViewModel value))
            return;
        // Replaces any earlier selection: the chosen value becomes the only included one, and
        // nothing is excluded.
        queryDataBuilder.SetAttributes(category, [value.ToModel()], []);
        await navigationService
            .NavigateAsync<AttributePageViewModel>((category, categorizedAttributeItems[category]))
            .ConfigureAwait(true);
    }

    [RelayCommand]
    private async Task NavigateToConfigPageAsync()
    {
        await navigationService.NavigateAsync<ConfigPageViewModel>().ConfigureAwait(true);
    }

    private async Task CheckServerStateAsync()
    {
        // ConfigureAwait(true) resumes on the captured context, so the property change
        // notifications raised here run there.
        ServerState = await queryService.GetServerStateAsync().ConfigureAwait(true);
        ValidateAllProperties();
        OnPropertyChanged(nameof(ValidationErrors));
        // An erroneous state is only logged here. The error is shown through ValidationErrors, and
        // navigation continues.
        if (!HasErrors) return;
        logger.LogWarning("Server state is erroneous: {State}", ServerState);
    }

    private async Task GetCategoriesAsync(DatabaseAvailableAttributeQueryData queryData)
    {
        logger.LogDebug("Getting available attributes");
        IsLoading = true;

        // Clearing and notifying before the fetch keeps stale categories off screen while
        // IsLoading is true.
        categorizedAttributeItems.Clear();
        OnPropertyChanged(nameof(TopLevelAttributes));
        try
        {
            foreach (var category in await queryService.GetAvailableAttributesAsync(queryData).ConfigureAwait(true))
            {
                // Each group collects all values sharing one attribute key, and each group becomes
                // one item. Items flagged IsIgnored are dropped.
                var attributes = category.Value.GroupBy(a => a.Key);
                var attributeItems = new List<AttributeItemViewModel>();
                foreach (var attribute in attributes)
                {
                    var vm = new AttributeItemViewModel(attribute.Key, attribute);
                    if (vm.IsIgnored) continue;

                    attributeItems.Add(vm);
                }

                categorizedAttributeItems.Add(category.Key, attributeItems);
            }
        }
        catch (OperationCanceledException)
        {
            logger.LogDebug("Getting available attributes was canceled");
            attributeQueryData = null;
            IsLoading = false;
            return;
        }

        // Example: if a category's items are all non-top-level, GetDefaultTopLevel appends one, so
        // TopLevelAttributes lists that category too.
        foreach (var pair in categorizedAttributeItems)
        {
            if (pair.Value.Any(s => s.IsTopLevel)) continue;
            pair.Value.Add(AttributeItemViewModel.GetDefaultTopLevel(pair.Key));
        }

        logger.LogInformation("Received {CategoryCount} available categories with {AttributeCount} attributes total",
            categorizedAttributeItems.Count, categorizedAttributeItems.SelectMany(c => c.Value).Count());

        OnPropertyChanged(nameof(TopLevelAttributes));
        IsLoading = false;
    }

    private bool RestoreAttributes()
    {
        var category = queryDataBuilder.Attributes.Category;
        if (!categorizedAttributeItems.TryGetValue(category, out var attributeItems))
        {
            logger.LogWarning("Can't restore attributes. Category is not available anymore {Cat}", category);
            queryDataBuilder.ResetAttributes();
            return false;
        }

        // Each saved list is split into values still offered by an item with the same key and
        // value, and values that are no longer offered.
        var (included, excludedIncluded) = Intersect(attributeItems, queryDataBuilder.Attributes.Included);
        var (excluded, excludedExcluded) = Intersect(attributeItems, queryDataBuilder.Attributes.Excluded);

        // If any saved value has vanished, the builder keeps only the available ones. The user is
        // shown the lost ones, with "+" marking included and "−" marking excluded.
        if (excludedIncluded.Count > 0 || excludedExcluded.Count > 0)
        {
            var includedText = string.Join("\n", excludedIncluded.Select(v => new AttributeValueViewModel(v.Key, v.Value, false)).Select(v => $"+ {v.DisplayKey}: {v.DisplayValue}"));
            var excludedText = string.Join("\n", excludedExcluded.Select(v => new AttributeValueViewModel(v.Key, v.Value, false)).Select(v => $"− {v.DisplayKey}: {v.DisplayValue}"));
            logger.LogWarning("These attributes are no longer available:\n{Included}\n{Excluded}", includedText, excludedText);
            queryDataBuilder.SetAttributes(category, included, excluded);

            dialogService.ShowAlert(
                Strings.SearchTypeSelectionPageViewModel_Title_DialogAttributesNotAvailable,
                Strings.SearchTypeSelectionPageViewModel_Text_DialogAttributesNotAvailable + "\n" + includedText +
                "\n" + excludedText);
        }

        // First cannot miss here, because Intersect kept only values whose key and value both
        // match an item.
        foreach (var inc in included)
        {
            var item = attributeItems.First(i => i.Key == inc.Key);
            item.IncludedValue = item.Values.First(v => v.Value == inc.Value);
        }

        foreach (var exc in excluded)
        {
            var item = attributeItems.First(i => i.Key == exc.Key);
            item.ExcludedValue = item.Values.First(v => v.Value == exc.Value);
        }

        return true;
    }

    /// <summary>
    /// Ok yields success, DatabaseFull yields its own message, and every other state yields the
    /// generic error text.
    /// </summary>
    public static ValidationResult? ValidateServerState(ServerState serverState, ValidationContext context)
    {
        return serverState switch
        {
            ServerState.Ok => ValidationResult.Success,
            ServerState.DatabaseFull => new ValidationResult(
                Strings.SearchTypeSelectionPageViewModel_Label_ErrorDatabaseFull),
            _ => new ValidationResult(Strings.SearchTypeSelectionPageViewModel_Label_ErrorUnknown)
        };
    }

    private static (List<AttributeValue> Included, List<AttributeValue> Excluded) Intersect(
        IEnumerable<AttributeItemViewModel> attributeItems, IEnumerable<AttributeValue> attributeValues)
    {
        // Example: saved values color=red and size=L, where only a color item offering red exists,
        // give true → [color=red] and false → [size=L]. A missing group becomes an empty list
        // below.
        var intersect = attributeValues.GroupBy(a => attributeItems.Any(i =>
            i.Key == a.Key && i.Values.Any(v => v.Value == a.Value))).ToDictionary(g => g.Key, g => g.ToList());
        intersect.TryGetValue(true, out var included);
        intersect.TryGetValue(false, out var excluded);
        return (included ?? [], excluded ?? []);
    }
}
