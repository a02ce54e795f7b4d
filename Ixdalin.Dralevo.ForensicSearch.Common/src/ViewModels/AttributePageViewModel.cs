/*
 * Backs an attribute-selection page for a search query. On navigation it takes a category and its
 * attribute items, restores earlier include and exclude choices from the query builder, and
 * subscribes to item changes. Each change writes the current selections back into the builder and
 * allows forward navigation only when a query can be built. When it can, a background search runs
 * to fill ExpectedNumberOfResults. Any running search is cancelled and awaited before a new one
 * starts and when the page is left.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Dralevo.ForensicSearch.Common.Collections;
using Ixdalin.Dralevo.ForensicSearch.Common.Extensions;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

public sealed partial class AttributePageViewModel : ObservableObject, INavigationAware
{
    private readonly ILogger<AttributePageViewModel> _logger;
    private readonly IQueryDataBuilder _queryDataBuilder;
    private readonly IQueryService _queryService;
    private readonly INavigationService _navigationService;
    /// <summary>
    /// Set only when navigation args carry the category tuple; otherwise the previous value is kept
    /// and still passed to SetAttributes.
    /// </summary>
    private Category _selectedCategory;
    /// <summary>
    /// Holds the one count search in flight; a new search replaces it only after the old one is
    /// cancelled and finished.
    /// </summary>
    private Task? _searchTask;

    public AttributePageViewModel(ILogger<AttributePageViewModel> logger,
                                  IQueryDataBuilder queryDataBuilder,
                                  IQueryService queryService,
                                  IOptions<AppSettings> options,
                                  INavigationService navigationService)
    {
        _logger = logger;
        _queryDataBuilder = queryDataBuilder;
        _queryService = queryService;
        _navigationService = navigationService;
        // Only the options argument is null-checked; the other dependencies are stored as given.
        Settings = options?.Value ?? throw new ArgumentNullException(nameof(options));
        // Starting empty lets TopLevelItem, Groups, Included and Excluded return empty results
        // before the first navigation.
        attributeItems = [];
    }

    public AppSettings Settings { get; }

    [ObservableProperty]
    private bool isExcludeModeSelected;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TopLevelItem))]
    [NotifyPropertyChangedFor(nameof(Groups))]
    private TransitiveObservableCollection<AttributeItemViewModel> attributeItems;

    [ObservableProperty]
    private int selectedGroupTabIndex;

    [ObservableProperty]
    private AttributeRendererViewModel? renderer;

    [ObservableProperty]
    private int? expectedNumberOfResults;

    /// <summary>
    /// SingleOrDefault throws if more than one item is marked top level.
    /// </summary>
    public AttributeItemViewModel? TopLevelItem => AttributeItems.SingleOrDefault(a => a.IsTopLevel);

    // Rearrange AttributeItems into a dictionary of groups ordered by Tab Index:
    public Dictionary<string, IEnumerable<AttributeItemViewModel>> Groups =>
            AttributeItems
                .Where(a => !a.IsTopLevel)
                .OrderBy(a => a.IsColor) // User requested that 'color' is just last
                .GroupBy(a => a.Group)
                .OrderBy(g => g.Key.GroupZOrder)
                .ToDictionary(g => g.Key.GroupKey.ToAttributeDisplayName(), g => g.Select(a => a));

    /// <summary>
    /// An item flagged as included whose value could not be restored (null) is left out rather than
    /// yielding null.
    /// </summary>
    public IEnumerable<AttributeValueViewModel> Included => AttributeItems
                .Where(a => a.IsIncluded)
                .Where(a => a.IncludedValue is not null)
                .Select(a => a.IncludedValue!);

    public IEnumerable<AttributeValueViewModel> Excluded => AttributeItems
                .Where(a => a.IsExcluded)
                .Where(a => a.ExcludedValue is not null)
                .Select(a => a.ExcludedValue!);

    public Task OnNavigatedToAsync(object? args = null)
    {
        // Returns before resetting the builder or subscribing, so the page keeps whatever state it
        // had.
        if (args is null)
        {
            _logger.LogError("Did not receive attributes to show");
            return Task.CompletedTask;
        }

        // Forward navigation stays disabled until OnAttributeChanged below recomputes it.
        _queryDataBuilder.ResetConfigs();
        _navigationService.AllowGoForward = false;

        // Args of any other type leave AttributeItems and Renderer unchanged, but the loop below
        // still resets and restores them.
        if (args is ValueTuple<Category, List<AttributeItemViewModel>> navigateTo)
        {
            (Category category, List<AttributeItemViewModel> attributeItems) = navigateTo;

            _logger.LogInformation("Received {Category} with {AttribCount} attributes", category, attributeItems.Count);

            _selectedCategory = category;
            AttributeItems = new(attributeItems);

            Renderer = new(attributeItems);
        }

        // Restores by matching the item key in the builder's lists, then picking the item value
        // with an equal Value; no match leaves the value null.
        foreach (var attributeItem in AttributeItems)
        {
            attributeItem.Reset();

            var includedAttribute = _queryDataBuilder.Attributes.Included.FirstOrDefault(a => a.Key == attributeItem.Key);
            if (includedAttribute is not null)
            {
                attributeItem.IncludedValue = attributeItem.Values.FirstOrDefault(a => a.Value == includedAttribute.Value);
            }

            var excludedAttribute = _queryDataBuilder.Attributes.Excluded.FirstOrDefault(a => a.Key == attributeItem.Key);
            if (excludedAttribute is not null)
            {
                attributeItem.ExcludedValue = attributeItem.Values.FirstOrDefault(a => a.Value == excludedAttribute.Value);
            }
        }

        // The handler is attached after restoration, so the assignments above do not reach it; the
        // call below runs it once instead.
        AttributeItems.ItemPropertyChanged += OnAttributeChanged;

        // The sender is not an item, so logging is skipped, but state is pushed to the builder and
        // a count search may start.
        OnAttributeChanged(this, new(string.Empty));

        IsExcludeModeSelected = false;

        SelectedGroupTabIndex = 0;

        return Task.CompletedTask;
    }

    public async Task OnNavigatedFromAsync(bool isBack = false)
    {
        if (AttributeItems is not null)
        {
            // Pairs with the subscription made on each navigation, so handlers do not pile up
            // across visits.
            AttributeItems.ItemPropertyChanged -= OnAttributeChanged;
        }

        if (isBack)
        {
            // Going back discards the attribute selection in the builder; leaving forward keeps it
            // for the next page.
            _queryDataBuilder.ResetAttributes();
        }

        if (_searchTask is not null && !_searchTask.IsCompleted)
        {
            // Cancelling before awaiting keeps a finished search from writing a count after the
            // page is left.
            _queryService.CancelQuery();
            await _searchTask.ConfigureAwait(true);
            _searchTask = null;
        }
    }

    [RelayCommand]
    private void Clear()
    {
        _logger.LogDebug("Clearing selections");

        // The builder is updated only through OnAttributeChanged, never directly here.
        foreach (var attributeItem in AttributeItems)
        {
            attributeItem.Reset();
        }
    }

    private void OnAttributeChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is AttributeItemViewModel attributeChanged)
        {
            // For logging only: an item that is neither included nor excluded reports "any".
            var value = attributeChanged.IsIncluded
                ? attributeChanged.IncludedValue?.Value
                : attributeChanged.IsExcluded
                    ? attributeChanged.ExcludedValue?.Value
                    : "any";

            _logger.LogDebug("Attribute {Name} changed to {Value}, triggered by {Property}",
                attributeChanged.Key, value, e.PropertyName);
        }

        // Both projections are recomputed on read, so bindings must be told to re-read them.
        OnPropertyChanged(nameof(Included));
        OnPropertyChanged(nameof(Excluded));

        var included = Included.Select(a => new AttributeValue(a.Key, a.Value));
        var excluded = Excluded.Select(a => new AttributeValue(a.Key, a.Value));

        _queryDataBuilder.SetAttributes(_selectedCategory, included, excluded);

        _navigationService.AllowGoForward = _queryDataBuilder.CanBuild<DatabaseAttributeQueryData>();

        if (_navigationService.AllowGoForward)
        {
            // Clears the old count so it is not shown while the new search runs.
            ExpectedNumberOfResults = null;

            if (_searchTask is not null && !_searchTask.IsCompleted)
            {
                _queryService.CancelQuery();
                // Blocks the calling thread until the cancelled search has ended, so two searches
                // never overlap.
                _searchTask.Wait();
            }

            // Build runs inside the lambda on the thread pool, not on the calling thread.
            _searchTask = Task.Run(() => RunAttributeSearchAsync(_queryDataBuilder.Build<DatabaseAttributeQueryData>()));
        }
    }

    private async Task RunAttributeSearchAsync(DatabaseAttributeQueryData queryData)
    {
        try
        {
            // The progress callback is ignored; only the number of events is used.
            var events = await _queryService.GetIvaEventsAsync(queryData, _ => { }).ConfigureAwait(true);
            ExpectedNumberOfResults = events.Count;
        }
        catch (OperationCanceledException)
        {
            // A cancelled search leaves ExpectedNumberOfResults null.
            _logger.LogDebug("Search was canceled");
        }
    }
}
