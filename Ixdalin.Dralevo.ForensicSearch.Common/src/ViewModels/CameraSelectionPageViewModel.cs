using System.CodeDom.Compiler;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Threading;
using Ixdalin.Dralevo.Common.Exceptions;
using Ixdalin.Dralevo.ForensicSearch.Common.Collections;
using Ixdalin.Dralevo.ForensicSearch.Common.Exceptions;
using Ixdalin.Dralevo.ForensicSearch.Common.Extensions;
using Ixdalin.Dralevo.ForensicSearch.Common.Messages;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.Common.Translation;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

/// <summary>
/// Viewmodel for the page selecting cameras based on the pins set in the configuration.
/// </summary>
public partial class CameraSelectionPageViewModel : ObservableValidator, IRecipient<CamerasChangedMessage>, INavigationAware
{
    /// <summary>
    /// Maximum allowed number of selected cameras.
    /// </summary>
    public const int MaxNumSelectedCameras = 10;

    private readonly ILogger<CameraSelectionPageViewModel> logger;
    private readonly ILogger<ThumbnailViewModel> thumbnailLogger;
    private readonly IMessenger messenger;
    private readonly ICameraService cameraService;
    private readonly IQueryService queryService;
    private readonly IDialogService dialogService;
    private readonly IQueryDataBuilder queryDataBuilder;
    private readonly INavigationService navigationService;
    private readonly IDispatcherService dispatcherService;

    /// <summary>
    /// Keyed by camera id and filled from the loaded containers. The selection handler looks up
    /// every checked leaf's Id here, so the keys must cover every leaf id in TreeItems.
    /// </summary>
    private readonly Dictionary<Guid, Camera> cameras = new();

    /// <summary>
    /// Both validators check the whole view model, not this value. ValidateAllProperties runs them,
    /// and their errors are attached to TreeItems.
    /// </summary>
    [ObservableProperty]
    [CustomValidation(typeof(CameraSelectionPageViewModel), nameof(ValidateCameraSelection))]
    [CustomValidation(typeof(CameraSelectionPageViewModel), nameof(ValidateCameraCount))]
    private TransitiveObservableCollection<TreeItemViewModel> treeItems = new();

    [ObservableProperty]
    private ListCollectionView treeItemsView = new(new List<TreeItemViewModel>());

    [ObservableProperty]
    private string filterText = string.Empty;

    /// <summary>
    /// Initializes a new instance of the <see cref="CameraSelectionPageViewModel"/> class.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="thumbnailLogger">The logger to pass to thumbnail view models.</param>
    /// <param name="options">App settings.</param>
    /// <param name="messenger">The messenger used to communicate with other parts of the MVVM system.</param>
    /// <param name="cameraService">The <see cref="ICameraService"/> used to retrieve the cameras from the Milestone network.</param>
    /// <param name="queryService">The query service.</param>
    /// <param name="dialogService">The dialog service.</param>
    /// <param name="queryDataBuilder">The <see cref="IQueryDataBuilder"/> used to set the cameras selected by the user.</param>
    /// <param name="navigationService">The navigation service.</param>
    /// <param name="dispatcherService">The service to run tasks on the UI thread.</param>
    public CameraSelectionPageViewModel(
        ILogger<CameraSelectionPageViewModel> logger,
        ILogger<ThumbnailViewModel> thumbnailLogger,
        IOptions<AppSettings> options,
        IMessenger messenger,
        ICameraService cameraService,
        IQueryService queryService,
        IDialogService dialogService,
        IQueryDataBuilder queryDataBuilder,
        INavigationService navigationService,
        IDispatcherService dispatcherService)
    {
        this.logger = logger;
        this.thumbnailLogger = thumbnailLogger;
        this.messenger = messenger;
        this.cameraService = cameraService;
        this.queryService = queryService;
        this.dialogService = dialogService;
        this.queryDataBuilder = queryDataBuilder;
        this.navigationService = navigationService;
        this.dispatcherService = dispatcherService;
        // The settings are read once here, so later changes to the options are not picked up.
        this.FeatureManagement = options.Value.FeatureManagement;
    }

    /// <summary>
    /// Gets the <see cref="TreeItemViewModel"/>s representing leaves (actual cameras) that are selected/checked.
    /// </summary>
    public IEnumerable<TreeItemViewModel> SelectedCameraTreeItems => TreeItemViewModel.CollectCheckedLeaves(this.TreeItems, new List<TreeItemViewModel>());

    /// <summary>
    /// Gets the current validation errors.
    /// </summary>
    public IEnumerable<ValidationResult> ValidationErrors => this.GetErrors();

    /// <summary>
    /// Gets the feature management settings.
    /// </summary>
    public FeatureManagement FeatureManagement { get; }

    /// <summary>
    /// Validates the count of the selected cameras.
    /// </summary>
    /// <param name="obj">Unused.</param>
    /// <param name="context">The validation context.</param>
    /// <returns>A validation result.</returns>
    public static ValidationResult? ValidateCameraCount(object? obj, ValidationContext? context)
    {
        ArgumentNullHelper.ThrowIfNull(context);
        // This cast holds only when the context was built for this view model, as
        // ValidateAllProperties does.
        CameraSelectionPageViewModel viewModel = (CameraSelectionPageViewModel)context.ObjectInstance;

        // This counts the loaded cameras, not the selected ones, so an empty camera service always
        // leaves the page in error.
        if (viewModel.cameras.Count == 0)
        {
            // we don't have any cameras
            return new ValidationResult(Strings.CameraSelectionPageViewModel_Label_ErrorNoIxdalinCameras);
        }

        return ValidationResult.Success;
    }

    /// <summary>
    /// Validates the camera selection.
    /// </summary>
    /// <param name="obj">Unused.</param>
    /// <param name="context">The validation context.</param>
    /// <returns>A validation result.</returns>
    public static ValidationResult? ValidateCameraSelection(object? obj, ValidationContext? context)
    {
        ArgumentNullHelper.ThrowIfNull(context);
        CameraSelectionPageViewModel viewModel = (CameraSelectionPageViewModel)context.ObjectInstance;

        // Exactly MaxNumSelectedCameras is allowed; 11 is the first count rejected. Each call
        // walks the whole tree again.
        if (viewModel.SelectedCameraTreeItems.Count() > MaxNumSelectedCameras)
        {
            // we have more than 10 cameras selected
            return new ValidationResult(string.Format(CultureInfo.CurrentCulture, Strings.CameraSelectionPageViewModel_Label_ErrorTooManyCameras, MaxNumSelectedCameras.ToString(CultureInfo.CurrentCulture)));
        }

        return ValidationResult.Success;
    }

    /// <inheritdoc/>
    public async void Receive(CamerasChangedMessage message)
    {
        // The reload runs through the dispatcher at background priority because it replaces
        // collections bound to the view. ConfigureAwait(true) keeps the continuations on the UI
        // thread.
        await this.dispatcherService.InvokeAsync(
            async () =>
            {
                try
                {
                    await this.LoadCamerasAsync().ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    this.logger.LogError(ex, @"Could not reload cameras");
                }
            }, DispatcherPriority.Background).ConfigureAwait(true);
    }

    /// <summary>
    /// Called when this page is navigated to.
    /// </summary>
    /// <param name="args">Optional arguments. Ignored.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task OnNavigatedToAsync(object? args = null)
    {
        // Messages are received only between navigating to and from this page, so reloads happen
        // only while it is shown.
        this.messenger.RegisterAll(this);
        // Forward stays blocked until loading finishes. It is then allowed only with at least one
        // selected camera and no validation errors.
        this.navigationService.AllowGoForward = false;

        await this.LoadCamerasAsync().ConfigureAwait(true);
        this.navigationService.AllowGoForward = this.SelectedCameraTreeItems.Any() && !this.HasErrors;
    }

    /// <summary>
    /// Called when this page is navigated from.
    /// </summary>
    /// <param name="isBack">Indicates whether navigation backwards to caller.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public Task OnNavigatedFromAsync(bool isBack = false)
    {
        this.messenger.UnregisterAll(this);
        return Task.CompletedTask;
    }

    partial void OnFilterTextChanged(string value)
    {
        // The filter reads FilterText each time it runs, so the views must be refreshed for new
        // text to take effect.
        this.TreeItemsView.RefreshAll();
    }

    [RelayCommand]
    private void ClearSelection()
    {
        this.logger.LogDebug(@"Clearing selection");
        foreach (TreeItemViewModel item in this.TreeItems)
        {
            // An empty set unchecks every leaf. Each leaf change goes through
            // OnCameraSelectionChanged, which revalidates and saves again.
            item.CheckAll(new HashSet<Guid>());
        }
    }

    private void OnCameraSelectionChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // This handler serves both ItemPropertyChanged and DescendantChanged, so it may be called
        // more than once for one change.
        if (sender is not TreeItemViewModel treeItemViewModel)
        {
            return;
        }

        // we are only interested in leaves
        if (treeItemViewModel.Children.Count > 0)
        {
            // The checked state of a parent follows from its leaves, so only leaf changes alter
            // the selection.
            return;
        }

        // validate
        this.ValidateAllProperties();
        if (this.HasErrors)
        {
            this.logger.LogDebug(@"Camera selection has errors");
        }

        // also without errors, so the view drops a message that no longer holds
        this.OnPropertyChanged(nameof(this.ValidationErrors));

        // independent of the errors (they reflect that the list of cameras changed)
        this.OnPropertyChanged(nameof(this.SelectedCameraTreeItems));

        // With errors, the builder keeps the last valid selection and forward navigation is
        // blocked.
        if (!this.HasErrors)
        {
            // if the selection is no error, we can save it
            this.queryDataBuilder.SetCameras(this.SelectedCameraTreeItems.Select(t => this.cameras[t.Id]).ToList().AsReadOnly());
            this.navigationService.AllowGoForward = this.SelectedCameraTreeItems.Any();
        }
        else
        {
            this.navigationService.AllowGoForward = false;
        }

        this.logger.LogDebug(@"Camera selection changed to {Cameras}", this.SelectedCameraTreeItems);
    }

    private async Task LoadCamerasAsync()
    {
        // Clearing first means the view shows no cameras while the service call is awaited.
        this.TreeItems.Clear();
        this.cameras.Clear();
        this.OnPropertyChanged(nameof(this.SelectedCameraTreeItems));

        // retrieve the cameras
        IReadOnlyCollection<Container> cameraContainers = await this.cameraService.GetCamerasAsync(Manufacturer.Ixdalin, MetadataType.Vcd).ConfigureAwait(true);

        // bring them into a more readable way
        foreach (Container container in cameraContainers)
        {
            container.CollectCameras(this.cameras);
        }

        // A failed compatibility check only logs and alerts; loading goes on without it.
        await this.CheckCompatibilitiesAsync(cameraContainers).ConfigureAwait(true);

        this.logger.LogInformation(@"Retrieved {NumContainers} containers with {NumCameras} total cameras", cameraContainers.Count, this.cameras.Count);

        // Assigning a new collection raises the property change. Handlers are attached to this
        // instance further down, not to the cleared one.
        this.TreeItems = new TransitiveObservableCollection<TreeItemViewModel>(
            cameraContainers.Select(c => c.ToTreeItemViewModel(this.cameraService, this.thumbnailLogger)));

        // collapse all path to a single element
        if (this.TreeItems.Count == 1)
        {
            // Only a single root is expanded; with several roots, each root is collapsed.
            CollapseRecursive(this.TreeItems[0], isRoot: true);
        }
        else
        {
            foreach (TreeItemViewModel treeItem in this.TreeItems)
            {
                CollapseRecursive(treeItem);
            }
        }

        // check the already selected cameras
        HashSet<Guid> selectedIds = this.queryDataBuilder.Cameras.Select(c => c.Id).ToHashSet();
        foreach (TreeItemViewModel item in this.TreeItems)
        {
            item.CheckAll(selectedIds);
        }

        // report the updated hierarchy
        this.OnPropertyChanged(nameof(this.SelectedCameraTreeItems));

        // listen to changes to topmost elements (will be propagated to all the tree)
        this.TreeItems.ItemPropertyChanged += this.OnCameraSelectionChanged;

        // also listen to changes to any item, given the current implementation, this is necessary
        // the ItemPropertyChanged listens to any property, but we have to keep set of cameras up to date
        foreach (TreeItemViewModel item in this.TreeItems)
        {
            item.DescendantChanged += this.OnCameraSelectionChanged;
        }

        // validate the initial state
        this.ValidateAllProperties();
        if (this.HasErrors)
        {
            this.OnPropertyChanged(nameof(this.ValidationErrors));
        }

        // listen to changes in the filter text
        this.TreeItemsView = (ListCollectionView)CollectionViewSource.GetDefaultView(this.TreeItems);
        this.TreeItemsView.AddFilterToAll(obj => TreeItemViewModel.FilterByText(obj, this.FilterText));
    }

    private async Task CheckCompatibilitiesAsync(IReadOnlyCollection<Container> cameraContainers)
    {
        List<Container> topLevelContainers = new();
        foreach (Container container in cameraContainers)
        {
            // we need to check the compatibility for the systems
            foreach (Container systemContainer in container.Containers.Where(c => c.Type == ContainerType.System))
            {
                topLevelContainers.Add(systemContainer);
            }
        }

        // no systems, but cameras (directly under system), take the first camera container to figure out the compatibility (there should be only one)
        if (topLevelContainers.Count == 0 && cameraContainers.Count > 0)
        {
            // Without any system, the first container stands in for the whole tree.
            topLevelContainers.Add(cameraContainers.First());
        }

        try
        {
            // Only ServerException is handled here; any other exception propagates to the caller.
            Dictionary<Container, bool> compatibilities = await this.queryService.GetCompatibilities(topLevelContainers).ConfigureAwait(true);

            foreach (KeyValuePair<Container, bool> keyValuePair in compatibilities)
            {
                // we don't set the HasInstalledPlugin property on ManagementServer, because the camera does not know its parent server yet
                if (!keyValuePair.Value)
                {
                    this.logger.LogWarning(@"System {SystemName} does not have a compatible version of the Plugin role installed", keyValuePair.Key.Name);
                }
            }
        }
        catch (ServerException ex)
        {
            this.logger.LogError(ex, @"Could not gather compatibilities");
            this.dialogService.ShowAlert("Error", Strings.DefaultCameraStatusService_Label_ErrorServer);
        }
    }

    /// <summary>
    /// For example, with root → A → B, where B has three children and root is the only root: root
    /// and A are expanded and B is collapsed. Child calls never pass isRoot.
    /// </summary>
    private static void CollapseRecursive(TreeItemViewModel node, bool isRoot = false)
    {
        if (isRoot && node.Parent is null)
        {
            // only existing camera
            node.IsExpanded = true;
        }
        else if (node.Parent is null)
        {
            // if the parent is null, but we are here, we have multiple cameras
            node.IsExpanded = false;
        }
        else if (node.Children.Count == 1)
        {
            // one child, expand
            node.IsExpanded = true;
        }
        else
        {
            // depth, so collapse (we have more than one child)
            node.IsExpanded = false;
        }

        foreach (TreeItemViewModel child in node.Children)
        {
            CollapseRecursive(child);
        }
    }
}
