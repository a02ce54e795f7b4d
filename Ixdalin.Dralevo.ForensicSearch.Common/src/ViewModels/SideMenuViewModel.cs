using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Ixdalin.Dralevo.Common.Exceptions;
using Ixdalin.Dralevo.ForensicSearch.Common.Messages;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.Common.Translation;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

/// <summary>
/// Represents the view model for the side menu.
/// </summary>
public partial class SideMenuViewModel : ObservableRecipient, IRecipient<IvaSearchOngoingMessage>, ISideMenuViewModel
{
    private readonly ILogger<SideMenuViewModel> logger;
    private readonly INavigationService navigationService;
    private readonly ICameraStatusService cameraStatusService;
    private readonly IDialogService dialogService;
    private readonly IQueryService queryService;
    private readonly IQueryDataBuilder queryDataBuilder;
    private readonly IDispatcherService dispatcherService;
    private readonly ICameraService cameraService;

    private bool informedUserAboutResultsDisappearing = false;

    /// <summary>
    /// Initializes a new instance of the <see cref="SideMenuViewModel"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="options">The options.</param>
    /// <param name="messenger">The messenger.</param>
    /// <param name="navigationService">The navigation service.</param>
    /// <param name="cameraStatusService">The camera status service.</param>
    /// <param name="dialogService">The dialog service.</param>
    /// <param name="queryService">The query service.</param>
    /// <param name="queryDataBuilder">The query data builder.</param>
    /// <param name="dispatcherService">The dispatcher service.</param>
    /// <param name="cameraService">The camera service.</param>
    public SideMenuViewModel(
        ILogger<SideMenuViewModel> logger,
        IOptions<AppSettings> options,
        IMessenger messenger,
        INavigationService navigationService,
        ICameraStatusService cameraStatusService,
        IDialogService dialogService,
        IQueryService queryService,
        IQueryDataBuilder queryDataBuilder,
        IDispatcherService dispatcherService,
        ICameraService cameraService)
        : base(messenger)
    {
        this.logger = logger;
        this.navigationService = navigationService;
        this.cameraStatusService = cameraStatusService;
        this.dialogService = dialogService;
        this.queryService = queryService;
        this.queryDataBuilder = queryDataBuilder;
        this.dispatcherService = dispatcherService;
        this.cameraService = cameraService;

        this.IsExpanded = true;
        this.FeatureManagement = options.Value.FeatureManagement;
    }

    /// <summary>
    /// Gets the feature management.
    /// </summary>
    /// <value>
    /// The feature management.
    /// </value>
    public FeatureManagement FeatureManagement { get; }

    /// <summary>
    /// Gets the where entries.
    /// </summary>
    /// <value>
    /// The where entries.
    /// </value>
    public IEnumerable<Tuple<string, Camera>> WhereEntries
        => this.queryDataBuilder.Cameras
            .Select(c => new Tuple<string, Camera>(c.IsPtz == true ? "camera_indoor" : "video", c));

    /// <summary>
    /// Gets the when entries.
    /// </summary>
    /// <value>
    /// The when entries.
    /// </value>
    public IEnumerable<string> WhenEntries =>
        [
            this.queryDataBuilder.StartTimeUtc.ToLocalTime().ToString(CultureInfo.CurrentCulture),
            this.queryDataBuilder.EndTimeUtc.ToLocalTime().ToString(CultureInfo.CurrentCulture)
        ];

    /// <summary>
    /// Gets the what entries.
    /// </summary>
    /// <value>
    /// The what entries.
    /// </value>
    public IEnumerable<WhatEntryBase> WhatEntries
    {
        get
        {
            // An attribute search takes precedence. Configs are listed only when no attribute is
            // set, and with neither the list is empty.
            if (this.queryDataBuilder.Attributes.HasAny)
            {
                var categoryAttributeValue = new AttributeValueViewModel("category", this.queryDataBuilder.Attributes.Category.ToString().ToLowerInvariant(), false);
                var categoryContent = new AttributeEntry(categoryAttributeValue.Icon, new AttributeValue(categoryAttributeValue.Key, categoryAttributeValue.Value), $"+ {categoryAttributeValue.DisplayKey}: {categoryAttributeValue.DisplayValue}");

                var includedContent = this.queryDataBuilder.Attributes.Included
                    .Select(a => new AttributeValueViewModel(a.Key, a.Value, false))
                    .Select(a => new AttributeEntry(a.Icon, new AttributeValue(a.Key, a.Value), $"+ {a.DisplayKey}: {a.DisplayValue}"));
                var excludedContent =
                    this.queryDataBuilder.Attributes.Excluded
                        .Select(a => new AttributeValueViewModel(a.Key, a.Value, false))
                        .Select(a => new AttributeEntry(a.Icon, new AttributeValue(a.Key, a.Value), $"− {a.DisplayKey}: {a.DisplayValue}"));

                // Order is category first, then included values (+), then excluded values (−).
                return includedContent.Prepend(categoryContent).Concat(excludedContent);
            }

            if (this.queryDataBuilder.ConfigsWithRule.Count != 0)
            {
                return this.queryDataBuilder.ConfigsWithRule
                    .Select(c => new ConfigEntry("document_report", c));
            }

            return [];
        }
    }

    /// <summary>
    /// Gets a value indicating whether the what is active.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the what is active; otherwise, <c>false</c>.
    /// </value>
    public bool IsWhatActive => this.CurrentPage is NavigationPage.SearchTypeSelectionPage or NavigationPage.ConfigPage or NavigationPage.AttributePage;

    /// <summary>
    /// Saving, clearing and loading are blocked while an analytics search runs.
    /// </summary>
    private bool CanSaveClearLoadSearch => !this.IsIvaSearchOngoing;

    /// <summary>
    /// Gets a value indicating whether this instance can generate report.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance can generate report; otherwise, <c>false</c>.
    /// </value>
    public bool CanGenerateReport => this.queryDataBuilder.CanBuild<ForensicIvaQueryData>() || this.queryDataBuilder.CanBuild<DatabaseAttributeQueryData>();

    /// <summary>
    /// Gets a value indicating whether this instance can edit side menu item.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance can edit side menu item; otherwise, <c>false</c>.
    /// </value>
    public bool CanEditSideMenuItem => this.CurrentPage == NavigationPage.ForensicSearchResultsPage && !this.IsIvaSearchOngoing;

    // MVVM properties
    // ==============================================================

    /// <summary>
    /// Gets or sets a value indicating whether this instance is expanded.
    /// </summary>
    [ObservableProperty]
    private bool isExpanded;

    /// <summary>
    /// Gets or sets a value indicating whether this instance is iva search ongoing.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanEditSideMenuItem))]
    [NotifyCanExecuteChangedFor(nameof(SaveSearchCommand), nameof(ClearSearchCommand), nameof(LoadSearchCommand))]
    private bool isIvaSearchOngoing;

    /// <summary>
    /// Gets or sets the current page.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsWhatActive))]
    [NotifyPropertyChangedFor(nameof(CanEditSideMenuItem))]
    private NavigationPage currentPage;

    /// <summary>
    /// Gets a value indicating whether debug UI should be shown.
    /// </summary>
    public static bool ShowDebug => false;

    /// <summary>
    /// Gets the serialized query data builder.
    /// </summary>
    /// <value>
    /// The serialized query data builder.
    /// </value>
    public string SerializedQueryDataBuilder => JsonSerializer.Serialize(this.queryDataBuilder);

    /// <inheritdoc />
    bool ISideMenuViewModel.IsActive
    {
        // Setting IsActive through the interface runs OnActivated or OnDeactivated. That registers
        // or unregisters the messenger recipients and the event handlers below.
        get => this.IsActive;
        set => this.IsActive = value;
    }

    // Overrides and property declarations

    protected override void OnActivated()
    {
        // Handlers are attached only while active and detached in OnDeactivated, so an inactive
        // menu does not track navigation or data changes.
        this.navigationService.Navigating += this.OnNavigating;
        this.queryDataBuilder.DataChanged += this.OnDataChanged;

        base.OnActivated();
    }

    protected override void OnDeactivated()
    {
        this.navigationService.Navigating -= this.OnNavigating;
        this.queryDataBuilder.DataChanged -= this.OnDataChanged;

        base.OnDeactivated();
    }

    private void OnNavigating(object? sender, NavigationEventArgs e)
    {
        // The current page follows the target of each navigation. This drives the result-page
        // warning and the editing state.
        this.CurrentPage = e.ToPage;
    }

    private void OnDataChanged(object? sender, EventArgs e)
    {
        // Notifications go through the dispatcher so bindings update on its thread, whichever
        // thread raised DataChanged.
        this.dispatcherService.Invoke(this.NotifyAll, System.Windows.Threading.DispatcherPriority.Normal);
    }

    /// <summary>
    /// Receives the message about an ongoing iva search.
    /// </summary>
    /// <param name="message">The message.</param>
    public void Receive(IvaSearchOngoingMessage message)
    {
        ArgumentNullHelper.ThrowIfNull(message);

        // The message value is true while an analytics search is running.
        this.IsIvaSearchOngoing = message.Value;
    }

    // Commands
    // ==============================================================

    #region Menu item

    /// <summary>
    /// Toggles the expansion.
    /// </summary>
    [RelayCommand]
    private void ToggleExpansion()
    {
        this.IsExpanded = !this.IsExpanded;
    }

    /// <summary>
    /// Navigates to the camera selection page.
    /// </summary>
    [RelayCommand]
    private async Task NavigateToCameraSelectionAsync()
    {
        if (!this.ConfirmMovingFromResultPage()) return;

        // The continuation stays on the captured UI context.
        await this.navigationService.NavigateAsync<CameraSelectionPageViewModel>().ConfigureAwait(true);
    }

    /// <summary>
    /// Navigates to the date and time selection page.
    /// </summary>
    [RelayCommand]
    private async Task NavigateToDateTimeSelectionAsync()
    {
        if (!this.ConfirmMovingFromResultPage()) return;

        await this.navigationService.NavigateAsync<DateTimeSelectionPageViewModel>().ConfigureAwait(true);
    }

    /// <summary>
    /// Navigates to the search type selection page.
    /// </summary>
    [RelayCommand]
    private async Task NavigateToSearchTypeSelectionAsync()
    {
        if (!this.ConfirmMovingFromResultPage()) return;

        await this.navigationService.NavigateAsync<SearchTypeSelectionPageViewModel>().ConfigureAwait(true);
    }

    /// <summary>
    /// Removes the camera.
    /// </summary>
    /// <param name="camera">The camera.</param>
    [RelayCommand]
    private async Task RemoveCamera(Camera camera)
    {
        // The camera's config and status report go with it.
        this.queryDataBuilder.RemoveCameraAndConfig(camera);
        this.cameraStatusService.RemoveReport(camera);

        // Attributes are kept only while an attribute query can still be built without this
        // camera. Otherwise they are reset along with returning to the start page.
        if (this.queryDataBuilder.CanBuild<DatabaseAvailableAttributeQueryData>())
        {
            await this.navigationService.NavigateAsync<ResultPageViewModel>().ConfigureAwait(true);
            return;
        }

        this.queryDataBuilder.ResetAttributes();
        await this.navigationService.NavigateAsync<StartPageViewModel>().ConfigureAwait(true);
    }

    /// <summary>
    /// Removes the configuration.
    /// </summary>
    /// <param name="cameraAndConfig">The camera and configuration.</param>
    [RelayCommand]
    private async Task RemoveConfig(CameraAndConfig cameraAndConfig)
    {
        // The camera stays in the search with an empty config. Its status is set to an error that
        // says the config is empty.
        cameraAndConfig.Config = new CameraConfig(cameraAndConfig.Camera, string.Empty, [], null);
        this.queryDataBuilder.UpdateConfig(cameraAndConfig);

        this.cameraStatusService.UpdateReport(cameraAndConfig.Camera, CameraStatus.Error, string.Format(CultureInfo.CurrentCulture, Strings.SideMenuViewModel_Label_ErrorConfigEmpty));

        if (this.queryDataBuilder.CanBuild<ForensicIvaQueryData>())
        {
            await this.navigationService.NavigateAsync<ResultPageViewModel>().ConfigureAwait(true);
            return;
        }

        await this.navigationService.NavigateAsync<StartPageViewModel>().ConfigureAwait(true);
    }

    /// <summary>
    /// Removes the attribute.
    /// </summary>
    /// <param name="attributeValue">The attribute.</param>
    [RelayCommand]
    private async Task RemoveAttribute(AttributeValue attributeValue)
    {
        // Category entries are displayed lowercased, so the match ignores case. Removing the
        // category clears every attribute, because included and excluded values depend on it.
        if (attributeValue.Value.Equals(this.queryDataBuilder.Attributes.Category.ToString(), StringComparison.OrdinalIgnoreCase))
        {
            this.queryDataBuilder.ResetAttributes();
        }
        else
        {
            this.queryDataBuilder.RemoveAttribute(attributeValue);
        }

        // If the remaining attributes still form a query, the results page is shown again.
        // Otherwise the search restarts from the start page.
        if (this.queryDataBuilder.CanBuild<DatabaseAttributeQueryData>())
        {
            await this.navigationService.NavigateAsync<ResultPageViewModel>().ConfigureAwait(true);
            return;
        }

        await this.navigationService.NavigateAsync<StartPageViewModel>().ConfigureAwait(true);
    }
    #endregion

    #region Save, Clear, Load
    /// <summary>
    /// Saves the search command.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSaveClearLoadSearch))]
    private void SaveSearch()
    {
        this.logger.LogInformation("Opening search save window");
        this.dialogService.ShowSearchSaveWindow(this.queryDataBuilder.IntermediateData);
    }

    /// <summary>
    /// Clear the search
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSaveClearLoadSearch))]
    private async Task ClearSearchAsync()
    {
        this.logger.LogDebug("Clearing search");

        // Navigation comes before clearing the builder, so the page being left does not react to
        // the partly cleared data.
        await this.navigationService.NavigateAsync<StartPageViewModel>().ConfigureAwait(true);

        this.queryDataBuilder.SetCameras([]);
        // The default range is the last 30 minutes. At 14:00 UTC it becomes 13:30 to 14:00.
        this.queryDataBuilder.SetTimeRange(DateTime.UtcNow.AddMinutes(-30), DateTime.UtcNow);
        this.queryDataBuilder.ResetConfigs();
        this.queryDataBuilder.ResetAttributes();

        this.cameraStatusService.ClearReports();

        // Recipients drop any events or results already shown.
        this.Messenger.Send(new ClearEventsMessage());
    }

    /// <summary>
    /// Loads the search
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSaveClearLoadSearch))]
    private async Task LoadSearchAsync()
    {
        this.logger.LogInformation("Opening search load window");
        var loadedData = this.dialogService.ShowSearchLoadWindow();
        // A null result leaves the current search and page untouched.
        if (loadedData == null)
        {
            return;
        }

        // The builder is emptied and the start page shown before any loaded value is applied.
        // Parts missing from the file stay at their reset state.
        this.queryDataBuilder.Reset();
        await this.navigationService.NavigateAsync<StartPageViewModel>().ConfigureAwait(true);

        var data = loadedData.Settings;

        // Filter the loaded cameras by what is currently in the camera service,
        // if anything is missing, we remove the cameras. Also remove the configs
        // that belong to the cameras.
        var cameras = await this.cameraService.GetCamerasFlatAsync(Manufacturer.Ixdalin, MetadataType.Vcd).ConfigureAwait(true);
        var cameraIdsInCameraService = cameras.Select(c => c.Id).ToHashSet();

        var filteredConfigs = new List<CameraAndConfig>();

        // Cameras and configs are paired by position, so the config at index i belongs to the
        // camera at index i. If either list is null, no pairs are kept and the configs end up
        // empty.
        if (data.Cameras != null && data.Configs != null)
        {
            var camerasNullable = data.Cameras.ToList();
            var configsNullable = data.Configs.ToList();
            // Entries past the end of the shorter list are dropped. For example, 3 cameras and 2
            // configs give at most 2 pairs.
            int count = Math.Min(camerasNullable.Count, configsNullable.Count);

            for (int i = 0; i < count; i++)
            {
                var camera = camerasNullable[i];
                var config = configsNullable[i];

                // A pair is kept only when the camera is non-null and still known to the camera
                // service, and its config is non-null. The kept pair takes the camera from the
                // camera list.
                if (camera != null && cameraIdsInCameraService.Contains(camera.Id) && config != null)
                {
                    filteredConfigs.Add(new CameraAndConfig(camera, config.Config));
                }
            }
        }

        // This assignment is never null, so the configs are always replaced below, with an empty
        // list when nothing matched.
        data.Configs = filteredConfigs;

        if (data.Cameras != null)
        {
            // Drops saved cameras whose id the camera service no longer lists, so the camera list
            // matches the filtered configs.
            data.Cameras = data.Cameras.Where(camera => cameraIdsInCameraService.Contains(camera.Id)).ToList();
            this.queryDataBuilder.SetCameras(data.Cameras);
        }

        if (data.StartTimeUtc != null && data.EndTimeUtc != null)
        {
            this.queryDataBuilder.SetTimeRange(data.StartTimeUtc.Value, data.EndTimeUtc.Value);
        }

        if (data.Configs != null)
        {
            this.queryDataBuilder.SetConfigs(data.Configs);
        }

        if (data.SelectedAttributes != null)
        {
            this.queryDataBuilder.SetAttributes(data.SelectedAttributes.Category, data.SelectedAttributes.Included, data.SelectedAttributes.Excluded);
        }
    }
    #endregion

    #region Report and query
    /// <summary>
    /// Navigates to the result page.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanGenerateReport))]
    private async Task NavigateToResultsAsync()
    {
        await this.navigationService.NavigateAsync<ResultPageViewModel>().ConfigureAwait(true);
    }

    /// <summary>
    /// Cancels the iva search.
    /// </summary>
    [RelayCommand]
    private void CancelIvaSearch()
    {
        this.queryService.CancelQuery();
    }
    #endregion

    /// <summary>
    /// Notifies all.
    /// </summary>
    private void NotifyAll()
    {
        this.OnPropertyChanged(nameof(this.WhereEntries));
        this.OnPropertyChanged(nameof(this.WhenEntries));
        this.OnPropertyChanged(nameof(this.WhatEntries));
        // CanGenerateReport depends on builder data, so the results command must re-evaluate
        // whenever the data changes.
        this.NavigateToResultsCommand.NotifyCanExecuteChanged();
        // Keeps the debug view of the builder in step with its data.
        this.OnPropertyChanged(nameof(this.SerializedQueryDataBuilder));
    }

    /// <summary>
    /// The warning is only raised when leaving the result page. It is shown at most until the user
    /// confirms it once.
    /// </summary>
    private bool ConfirmMovingFromResultPage()
    {
        if (this.CurrentPage == NavigationPage.ForensicSearchResultsPage && !this.informedUserAboutResultsDisappearing)
        {
            var ok = this.dialogService.ShowConfirmationDialog(Strings.SideMenuViewModel_Label_DialogLeavePage, Strings.SideMenuViewModel_Label_DialogResultsClearConfirmation);
            // Storing the answer means a "no" asks again next time. After a "yes", this instance
            // never asks again, because nothing shown resets the flag.
            this.informedUserAboutResultsDisappearing = ok;
            return ok;
        }

        return true;
    }

    // Debug commands
    // ==============================================================

    /// <summary>
    /// Runs the garbage collector.
    /// </summary>
    [RelayCommand]
    private void DebugRunGc()
    {
        this.logger.LogDebug("Running garbage collector");
        // The second collection reclaims objects released by the finalizers that ran in between.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
    }

    /// <summary>
    /// Clears the results.
    /// </summary>
    [RelayCommand]
    private void DebugClearResults()
    {
        this.logger.LogDebug("Clearing results");
        this.Messenger.Send(new ClearEventsMessage());
    }

    /// <summary>
    /// Opens the debug media player.
    /// </summary>
    [RelayCommand]
    private void DebugOpenMediaPlayer()
    {
        this.logger.LogDebug("Open debug media player");
        this.dialogService.ShowDebugMediaPlayerWindow();
    }
}
