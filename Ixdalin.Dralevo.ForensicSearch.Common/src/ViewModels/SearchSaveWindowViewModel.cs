/*
 * View model for a dialog that stores the current search query under a name. LoadedAsync fetches
 * the current user's stored search keys, puts a placeholder "New Search" key first, and exposes
 * them through a filterable collection view. Choosing an entry either clears the form for a new
 * search or loads that search's description from storage. The include flags decide which parts of
 * the held query data go into the stored SearchDetails. Save writes the result as private under
 * the current user or public under the public username, and raises RequestCloseDialog with true on
 * success. LoadedAsync must run first, since it fills SavedSearches.
 */
namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

using System.Globalization;
using System.Windows.Data;
using Ixdalin.Dralevo.Common.Extensions;
using Ixdalin.Dralevo.ForensicSearch.Common.Extensions;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.Common.Translation;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Options;

public sealed partial class SearchSaveWindowViewModel(
    IOptions<AppSettings> options,
    IStorageService storageService,
    IUserService userService,
    IntermediateQueryData intermediateQueryData)
    : ObservableObject, IDisposable, IDialogViewModel
{
    /// <summary>
    /// Name of the placeholder key inserted first; DisplaySelectedSearch recognises the placeholder
    /// by reference as the first key, not by this name.
    /// </summary>
    private const string InitialName = "New Search";

    private readonly IStorageService storageService = storageService;
    private readonly IUserService userService = userService;

    /// <summary>
    /// Save sets the excluded parts of this instance to null before storing it.
    /// </summary>
    [ObservableProperty]
    private IntermediateQueryData savingIntermediateQueryData = intermediateQueryData;

    /// <summary>
    /// Each change re-runs the duplicate check through OnNameChanged and re-evaluates SaveCommand.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    [NotifyPropertyChangedFor(nameof(CanSaveConfig))]
    private string name;

    [ObservableProperty]
    private string description;

    [ObservableProperty]
    private bool isPrivateSearch;

    [ObservableProperty]
    private bool isOnlyShowPrivateSearch;

    /// <summary>
    /// CanSaveConfig needs at least one of the four include flags set. Cameras and configs are
    /// linked by the change handlers at the end of the class.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    [NotifyPropertyChangedFor(nameof(CanSaveConfig))]
    private bool isCamerasIncluded;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    [NotifyPropertyChangedFor(nameof(CanSaveConfig))]
    private bool isTimeIncluded;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    [NotifyPropertyChangedFor(nameof(CanSaveConfig))]
    private bool isConfigsIncluded;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    [NotifyPropertyChangedFor(nameof(CanSaveConfig))]
    private bool isAttributesIncluded;

    /// <summary>
    /// Empty placeholder until LoadedAsync replaces it with a view over the loaded keys.
    /// </summary>
    [ObservableProperty]
    private ListCollectionView savedSearchesView = new(new List<StorageKey>());

    /// <summary>
    /// The enabled flags record whether the query holds data for each part. They are set only when
    /// loading keys succeeds and otherwise stay false.
    /// </summary>
    [ObservableProperty]
    private bool isCamerasEnabled;

    [ObservableProperty]
    private bool isTimeEnabled;

    [ObservableProperty]
    private bool isConfigsEnabled;

    [ObservableProperty]
    private bool isAttributesEnabled;

    /// <summary>
    /// Key to access level. The placeholder is found as the first key, which relies on the
    /// dictionary keeping insertion order when nothing is removed.
    /// </summary>
    [ObservableProperty]
    private Dictionary<StorageKey, Access> savedSearches = [];

    [ObservableProperty]
    private StorageKey? selectedItem;

    [ObservableProperty]
    private bool isAddNewSearch;

    /// <summary>
    /// Any non-empty message disables saving. Only DisplaySelectedSearch clears it again.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    [NotifyPropertyChangedFor(nameof(CanSaveConfig))]
    private string errorMessage = string.Empty;

    /// <summary>
    /// Only reports a clash and does not block saving. Typing "New Search" with private access sets
    /// it, because the placeholder key is stored as private.
    /// </summary>
    [ObservableProperty]
    private bool hasDuplicate;

    public event EventHandler<RequestCloseEventArgs>? RequestCloseDialog;

    /// <summary>
    /// Example: Name "  " with cameras included gives false, because whitespace-only names fail the
    /// check.
    /// </summary>
    private bool CanSaveConfig => string.IsNullOrEmpty(ErrorMessage)
                                  && !string.IsNullOrWhiteSpace(Name)
                                  && (IsCamerasIncluded || IsTimeIncluded || IsConfigsIncluded || IsAttributesIncluded);

    /// <summary>
    /// Throws when options is null.
    /// </summary>
    public FeatureManagement FeatureManagement { get; } = options?.Value.FeatureManagement ?? throw new ArgumentNullException(nameof(options));

    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }

    [RelayCommand]
    private async Task LoadedAsync()
    {
        // On failure SavedSearches stays empty, so the view below is built from an empty list.
        if ((await storageService.GetKeysAsync(userService.CurrentUsername).ConfigureAwait(true)) is { Success: true } result)
        {
            SavedSearches.Add(new StorageKey(InitialName, userService.CurrentUsername), Access.Private);
            SavedSearches.AddRange(result.Content.ToDictionary(x => x.Key, x => x.Access));
            // Selecting the placeholder opens the dialog in new-search mode.
            SelectedItem = SavedSearches.Keys.First();
            await DisplaySelectedSearch().ConfigureAwait(true);
            IsCamerasEnabled = SavingIntermediateQueryData.Cameras is { Count: > 0 };
            IsTimeEnabled = SavingIntermediateQueryData.StartTimeUtc.HasValue || SavingIntermediateQueryData.EndTimeUtc.HasValue;
            IsConfigsEnabled = SavingIntermediateQueryData.Configs is { Count: > 0 };
            IsAttributesEnabled = SavingIntermediateQueryData.SelectedAttributes != null && SavingIntermediateQueryData.SelectedAttributes.HasAny;
        }
        else
        {
            ErrorMessage = string.Format(CultureInfo.CurrentCulture, Strings.SearchSaveWindowViewModel_Label_ErrorGetKeysFails);
        }

        // The view wraps a copy of the keys, so later changes to SavedSearches do not reach it.
        // When IsOnlyShowPrivateSearch is set, the filter keeps only keys with private access.
        SavedSearchesView = (ListCollectionView)CollectionViewSource.GetDefaultView(SavedSearches.Keys.ToList());
        SavedSearchesView.Filter = sk => this.IsOnlyShowPrivateSearch == false || SavedSearches[(StorageKey)sk] == Access.Private;
    }

    [RelayCommand]
    private async Task SelectionChangedAsync(StorageKey? selectedItem)
    {
        SelectedItem = selectedItem;
        await DisplaySelectedSearch().ConfigureAwait(true);
    }

    private void ValidateDuplicateSaving()
    {
        // Matches on name and access only, ignoring the owner.
        HasDuplicate = SavedSearches.Any(s => s.Key.Name == Name && s.Value == (IsPrivateSearch ? Access.Private : Access.Public));
    }

    private async Task DisplaySelectedSearch()
    {
        if (SelectedItem == null)
        {
            return;
        }

        // A key that is equal but a different instance from the placeholder takes the load branch
        // instead.
        if (ReferenceEquals(SelectedItem, SavedSearches.Keys.First()))
        {
            IsAddNewSearch = true;
            Name = null;
            IsPrivateSearch = false;
            Description = null;
            ErrorMessage = string.Empty;
        }
        else
        {
            IsAddNewSearch = false;
            if ((await storageService.LoadAsync<SearchDetails>(SelectedItem, SelectedItem.Owner).ConfigureAwait(true)) is { Success: true } result)
            {
                Name = SelectedItem.Name;
                IsPrivateSearch = SavedSearches[SelectedItem] == Access.Private;
                Description = result.Content?.Description;
                ErrorMessage = string.Empty;
            }
            else
            {
                Name = null;
                IsPrivateSearch = false;
                Description = null;
                ErrorMessage = string.Format(CultureInfo.CurrentCulture, Strings.SearchSaveWindowViewModel_Label_ErrorLoadFails);
            }
        }

        // The include flags are reset from the query data on every selection, so user toggles are
        // lost when switching entries. Time counts as included only when a start time is present.
        IsCamerasIncluded = SavingIntermediateQueryData.Cameras != null;
        IsTimeIncluded = SavingIntermediateQueryData.StartTimeUtc.HasValue;
        IsConfigsIncluded = SavingIntermediateQueryData.Configs?.Count > 0;
        IsAttributesIncluded = SavingIntermediateQueryData.SelectedAttributes != null && SavingIntermediateQueryData.SelectedAttributes.HasAny;
    }

    [RelayCommand]
    private void Cancel()
    {
        this.RequestCloseDialog?.Invoke(this, new RequestCloseEventArgs(false));
    }

    [RelayCommand(CanExecute = nameof(CanSaveConfig))]
    private async Task Save()
    {
        // Guards the command against running when it is invoked without its CanExecute check.
        if (Name == null || SelectedItem == null)
        {
            return;
        }

        // Excluding time clears both the start and the end.
        SavingIntermediateQueryData.Cameras = IsCamerasIncluded ? SavingIntermediateQueryData.Cameras : null;
        SavingIntermediateQueryData.StartTimeUtc = IsTimeIncluded ? SavingIntermediateQueryData.StartTimeUtc : null;
        SavingIntermediateQueryData.EndTimeUtc = IsTimeIncluded ? SavingIntermediateQueryData.EndTimeUtc : null;
        SavingIntermediateQueryData.Configs = IsConfigsIncluded ? SavingIntermediateQueryData.Configs : null;
        SavingIntermediateQueryData.SelectedAttributes = IsAttributesIncluded ? SavingIntermediateQueryData.SelectedAttributes : null;
        var accessType = IsPrivateSearch ? Access.Private : Access.Public;
        // Private searches belong to the current user and public ones to the shared public
        // username.
        var owner = IsPrivateSearch ? userService.CurrentUsername : userService.PublicUsername;
        // The key is built from the typed name and chosen owner, not from SelectedItem.
        if ((await storageService.SaveAsync(new StorageKey(Name, owner), owner, accessType, new SearchDetails(SavingIntermediateQueryData, Description)).ConfigureAwait(true)) is { Success: true })
        {
            this.RequestCloseDialog?.Invoke(this, new RequestCloseEventArgs(true));
        }
        else
        {
            // The dialog stays open, and the message keeps SaveCommand disabled until another
            // selection clears it.
            ErrorMessage = string.Format(CultureInfo.CurrentCulture, Strings.SearchSaveWindowViewModel_Label_ErrorSaveFails);
        }
    }

    partial void OnIsOnlyShowPrivateSearchChanged(bool value)
    {
        // Re-applies the filter so the private-only toggle takes effect at once.
        this.SavedSearchesView.RefreshAll();
    }

    partial void OnNameChanged(string value)
    {
        this.ValidateDuplicateSaving();
    }

    partial void OnIsPrivateSearchChanged(bool value)
    {
        this.ValidateDuplicateSaving();
    }

    partial void OnIsCamerasIncludedChanged(bool value)
    {
        // Configs cannot stay included without cameras. The handlers do not loop, because each one
        // assigns only when the value differs.
        if (!value && this.IsConfigsIncluded)
        {
            this.IsConfigsIncluded = false;
        }
    }

    partial void OnIsConfigsIncludedChanged(bool value)
    {
        // Including configs forces cameras on.
        if (value && !this.IsCamerasIncluded)
        {
            this.IsCamerasIncluded = true;
        }
    }
}
