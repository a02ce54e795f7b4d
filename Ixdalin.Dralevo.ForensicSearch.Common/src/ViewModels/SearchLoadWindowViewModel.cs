/*
 * Backs a dialog that lists the current user's saved searches, filters them, previews the selected
 * one's details, deletes one in two steps and closes with an open or cancel result. LoadedAsync
 * fetches the keys and their access levels into SavedSearches, then wraps the keys in a filtered
 * view. Each selection change loads that search's details through DisplaySelectedSearch.
 * ErrorMessage is shared by load errors and the delete confirmation prompt, and whenever it is
 * non-empty the Open command is disabled. Open and Cancel only raise RequestCloseDialog, with true
 * or false.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;

using Ixdalin.Dralevo.ForensicSearch.Common.Extensions;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.Common.Translation;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

/// <summary>
/// Represents the view model for the window where the search is loaded.
/// </summary>
public sealed partial class SearchLoadWindowViewModel : ObservableObject, IDisposable, IDialogViewModel
{
    private readonly IStorageService storageService;
    private readonly IUserService userService;

    [ObservableProperty] private string filterText = string.Empty;
    [ObservableProperty] private bool isOnlyShowPrivateSearch;

    /// <summary>
    /// Maps each saved search key to its access level. IsPrivateSearch and the view filter index it
    /// directly, so every key shown in the view must also be a key here.
    /// </summary>
    [ObservableProperty] private Dictionary<StorageKey, Access> savedSearches = new();
    /// <summary>
    /// Rebuilt in LoadedAsync over a list copied from the dictionary's keys, so adding to
    /// SavedSearches later does not add rows to the view.
    /// </summary>
    [ObservableProperty] private ListCollectionView savedSearchesView;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanOpenConfig))]
    [NotifyPropertyChangedFor(nameof(IsPrivateSearch))]
    [NotifyCanExecuteChangedFor(nameof(OpenCommand))]
    private StorageKey? selectedItem;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsCamerasIncluded))]
    [NotifyPropertyChangedFor(nameof(IsTimeIncluded))]
    [NotifyPropertyChangedFor(nameof(IsConfigsIncluded))]
    [NotifyPropertyChangedFor(nameof(IsAttributesIncluded))]
    [NotifyPropertyChangedFor(nameof(Description))]
    private SearchDetails? selectedSearchDetails = null;

    /// <summary>
    /// Besides errors, this holds the delete confirmation text while a delete is pending, which
    /// also blocks Open until the prompt is cleared.
    /// </summary>
    [ObservableProperty][NotifyPropertyChangedFor(nameof(CanOpenConfig))][NotifyCanExecuteChangedFor(nameof(OpenCommand))] private string errorMessage = string.Empty;

    /// <summary>
    /// Set by the first Delete call; the next Delete call acts on the selected item.
    /// </summary>
    [ObservableProperty] private bool isDeleteSearchOngoing = false;

    /// <summary>
    /// Initializes a new instance of the <see cref="SearchLoadWindowViewModel"/> class.
    /// </summary>
    /// <param name="storageService">The storage service used to get the existing saved searches.</param>
    /// <param name="userService">The user service</param>
    public SearchLoadWindowViewModel(IStorageService storageService, IUserService userService)
    {
        this.storageService = storageService;
        this.userService = userService;
        // SavedSearches is still empty here, so the view starts with no rows until LoadedAsync
        // replaces it.
        this.savedSearchesView = new ListCollectionView(SavedSearches.Keys.ToList());
    }

    /// <summary>
    /// Gets a value indicating whether the selected search corresponds to a private search (not shared with other users).
    /// </summary>
    public bool IsPrivateSearch => SelectedItem is not null && SavedSearches[SelectedItem] == Access.Private;

    /// <summary>
    /// gets a boolean that shows if the settings of cameras exists or not.
    /// </summary>
    public bool IsCamerasIncluded => SelectedSearchDetails?.Settings.Cameras is not null;

    /// <summary>
    /// gets a boolean that shows if the start/ end time exists or not.
    /// </summary>
    public bool IsTimeIncluded => SelectedSearchDetails?.Settings.StartTimeUtc is not null || SelectedSearchDetails?.Settings.EndTimeUtc is not null;

    /// <summary>
    /// gets a boolean that shows if the settings of configs exists or not.
    /// </summary>
    public bool IsConfigsIncluded => SelectedSearchDetails?.Settings.Configs?.Count > 0;

    /// <summary>
    /// gets a boolean that shows if the settings of attribute exists or not.
    /// </summary>
    public bool IsAttributesIncluded => SelectedSearchDetails?.Settings.SelectedAttributes?.HasAny ?? false;

    /// <summary>
    /// gets the description of the selected search configuration display in the search box.
    /// </summary>
    public string? Description => SelectedSearchDetails?.Description;

    /// <summary>
    /// Example: while a delete is pending, ErrorMessage holds the prompt, so this is false even
    /// with an item selected.
    /// </summary>
    private bool CanOpenConfig => string.IsNullOrEmpty(ErrorMessage) && SelectedItem is not null;

    /// <summary>
    /// Request closing dialog with result value.
    /// </summary>
    public event EventHandler<RequestCloseEventArgs>? RequestCloseDialog;

    /// <summary>
    /// Disposes.
    /// </summary>
    public void Dispose()
    {
        // No resources are released here; finalization is only suppressed.
        GC.SuppressFinalize(this);
    }

    [RelayCommand]
    private async Task LoadedAsync()
    {
        // Resumes on the captured context, so the bound properties set below change on the
        // caller's context.
        StorageResult<IEnumerable<(StorageKey key, Access access)>> storageResult = await this.storageService.GetKeysAsync(this.userService.CurrentUsername)
                                                                                              .ConfigureAwait(continueOnCapturedContext: true);

        if (storageResult.Success)
        {
            // ToDictionary throws if the storage returns the same key twice.
            this.SavedSearches = storageResult.Content.ToDictionary(x => x.key, x => x.access);
        }
        else
        {
            // On failure SavedSearches keeps its previous contents, which is the empty dictionary
            // on the first load.
            this.ErrorMessage = string.Format(CultureInfo.CurrentCulture, Strings.SearchLoadWindowViewModel_Label_ErrorGetKeysFails);
        }

        // With nothing selected this just clears the details.
        await DisplaySelectedSearch()
            .ConfigureAwait(continueOnCapturedContext: true);

        this.SavedSearchesView = (ListCollectionView)CollectionViewSource.GetDefaultView(this.savedSearches.Keys.ToList());
        // Rows are hidden first by access, then by a case-insensitive substring match on the name.
        // Example: FilterText "park" keeps "Parking Lot". An empty FilterText keeps every name,
        // because IndexOf of an empty string returns 0.
        this.SavedSearchesView.Filter = sk =>
        {
            StorageKey storageKey = (StorageKey)sk;

            if (this.IsOnlyShowPrivateSearch && this.SavedSearches[storageKey] == Access.Public)
            {
                return false;
            }

            return storageKey.Name
                             .IndexOf(this.FilterText, StringComparison.OrdinalIgnoreCase) >= 0;
        };
    }

    [RelayCommand]
    private async Task SelectionChangedAsync(StorageKey? selectedItem)
    {
        this.SelectedItem = selectedItem;

        await DisplaySelectedSearch()
            .ConfigureAwait(continueOnCapturedContext: true);

        // Cancels any delete armed for the previously selected item. On a successful load,
        // DisplaySelectedSearch has already cleared the prompt text.
        this.IsDeleteSearchOngoing = false;
    }

    [RelayCommand]
    private async Task Delete(object value)
    {
        // The first call only arms the delete and shows the confirmation prompt; nothing is
        // removed yet.
        if (this.IsDeleteSearchOngoing == false)
        {
            this.IsDeleteSearchOngoing = true;
            this.ErrorMessage = string.Format(CultureInfo.CurrentCulture, Strings.SearchLoadWindowViewModel_Label_ErrorDeleteSearch);
            return;
        }

        // Only the string "true" confirms. Any other value falls through and resets the pending
        // state and the message.
        if (value.Equals("true") && this.SelectedItem is not null)
        {
            StorageResult<SearchDetails> deleteResult = await storageService.DeleteAsync<SearchDetails>(this.SelectedItem, this.userService.CurrentUsername).ConfigureAwait(continueOnCapturedContext: true);

            if (!deleteResult.Success)
            {
                this.ErrorMessage = string.Format(CultureInfo.CurrentCulture, Strings.SearchLoadWindowViewModel_Label_ErrorDeleteFails);
                // Returning here leaves IsDeleteSearchOngoing set, so the next Delete call goes
                // straight to this confirmation check.
                return;
            }

            // The key is removed from both the dictionary and the view's list, which keeps the
            // filter's dictionary lookup valid for every remaining row.
            this.SavedSearches.Remove(this.SelectedItem);
            this.SavedSearchesView.Remove(this.SelectedItem);
            this.SavedSearchesView.RefreshAll();
        }

        this.IsDeleteSearchOngoing = false;
        this.ErrorMessage = string.Empty;
    }

    [RelayCommand]
    private void Cancel()
    {
        // False reports that the dialog was dismissed without choosing a search.
        RequestCloseDialog?.Invoke(this, new RequestCloseEventArgs(false));
    }

    [RelayCommand(CanExecute = nameof(CanOpenConfig))]
    private void Open()
    {
        // True reports that the selected search should be opened; the caller reads SelectedItem.
        RequestCloseDialog?.Invoke(this, new RequestCloseEventArgs(true));
    }

    /// <summary>
    /// Loads the selected search's details for the preview properties. A successful load clears
    /// ErrorMessage; a failure sets an error and empties the details.
    /// </summary>
    private async Task DisplaySelectedSearch()
    {
        if (this.SelectedItem is not null)
        {
            StorageResult<SearchDetails> loadResult = await this.storageService.LoadAsync<SearchDetails>(this.SelectedItem, this.userService.CurrentUsername)
                                                                .ConfigureAwait(continueOnCapturedContext: true);
            this.ErrorMessage = loadResult.Success ? string.Empty : string.Format(CultureInfo.CurrentCulture, Strings.SearchSaveWindowViewModel_Label_ErrorLoadFails);
            this.SelectedSearchDetails = loadResult.Success ? loadResult.Content : null;
        }
        else
        {
            this.SelectedSearchDetails = null;
        }
    }

    partial void OnFilterTextChanged(string value)
    {
        // The filter reads FilterText each time it runs, so RefreshAll is called for the list to
        // reflect the new text.
        this.SavedSearchesView.RefreshAll();
    }

    partial void OnIsOnlyShowPrivateSearchChanged(bool value)
    {
        // Refreshed for the same reason, because the filter reads this flag at evaluation time.
        this.SavedSearchesView.RefreshAll();
    }
}
