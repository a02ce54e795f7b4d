namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using Microsoft.Extensions.Logging;

using Extensions;
using Messages;
using Models;
using Services;

using Collections;
using Translation;

///<inheritdoc cref="ICameraSelectionViewModel"/>
public partial class CameraSelectionViewModel : ObservableValidator, ICameraSelectionViewModel
{
    /// <summary>
    /// The maximum amount of cameras the user is allowed to select
    /// </summary>
    public const int MaxNumSelectedCameras = 10;
    private readonly ILogger<CameraSelectionViewModel> m_logger;
    private readonly IMessenger m_messenger;
    private readonly ICameraService m_cameraService;
    private readonly Dictionary<Guid, Models.Camera> m_cameras = new();

    private bool m_camerasLoaded;

    /// <summary>
    /// Constructs a new instance of the <see cref="CameraSelectionViewModel"/> class.
    /// </summary>
    /// <param name="logger">The logger instance to use</param>
    /// <param name="messenger">The messenger to use</param>
    /// <param name="cameraService">The camera service to use</param>
    public CameraSelectionViewModel(ILogger<CameraSelectionViewModel> logger, IMessenger messenger,
        ICameraService cameraService)
    {
        m_logger = logger;
        m_messenger = messenger;
        m_cameraService = cameraService;

        m_treeItemsView = new ListCollectionView(m_treeItems);
    }

    /// <summary>
    /// Root container with all cameras
    /// </summary>
    [ObservableProperty]
    [CustomValidation(typeof(CameraSelectionViewModel), nameof(ValidateCameraSelection))]
    [CustomValidation(typeof(CameraSelectionViewModel), nameof(ValidateCameraCount))]
    private TransitiveObservableCollection<TreeItemViewModel> m_treeItems = new();

    [ObservableProperty]
    private ListCollectionView m_treeItemsView;

    /// <summary>
    /// List of currently selected cameras
    /// </summary>
    [ObservableProperty]
    private List<Models.Camera> m_selectedCameras = new();

    /// <summary>
    /// Text to filter tree items by
    /// </summary>
    [ObservableProperty]
    private string filterText = string.Empty;

    partial void OnFilterTextChanged(string value)
    {
        TreeItemsView.RefreshAll();
    }

    /// <summary>
    /// Triggers after the layout of this element has been updated
    /// </summary>
    [RelayCommand]
    private async Task LayoutUpdatedAsync()
    {
        // Cameras load only on the first layout pass; the flag is set before the await so that
        // further layout passes during the load do not start a second fetch.
        if (!m_camerasLoaded)
        {
            m_camerasLoaded = true;
            var cameraContainers = await m_cameraService.GetCamerasAsync().ConfigureAwait(true);

            // Rebuilds the id lookup that GetSelectedCameras relies on; it must be filled before
            // TreeItems is replaced and validated.
            m_cameras.Clear();
            foreach (var container in cameraContainers)
            {
                CollectCameras(container);
            }

            m_logger.LogInformation("Retrieved {NumContainers} containers with {NumCameras} total cameras"
                , cameraContainers.Count, m_cameras.Count);
            // Replacing TreeItems drops the handler on the previous collection, so ItemPropertyChanged is
            // subscribed again on the new one just below.
            TreeItems = new TransitiveObservableCollection<TreeItemViewModel>(cameraContainers.Select(c => c.ToTreeItemViewModel()));

            TreeItems.ItemPropertyChanged += OnCameraSelectionChanged;

            // Runs the checks once straight after loading, so an empty camera set is reported at
            // once, before the operator ticks anything.
            ValidateAllProperties();

            // By setting the picker in a static resource to a container, everything needs to be bound explicitly
            TreeItemsView = (ListCollectionView)CollectionViewSource.GetDefaultView(TreeItems);
            // The view is swapped out after validation, and the filter is attached to the new
            // view. The view built in the constructor never gets this filter.
            TreeItemsView.AddFilterToAll(FilterFun);
        }
    }

    private void CollectCameras(Common.Container cameraContainer)
    {
        foreach (var childContainer in cameraContainer.Containers)
        {
            CollectCameras(childContainer);
        }

        foreach (var cam in cameraContainer.Cameras)
        {
            // If an id appears twice in the tree, only its first occurrence is kept and the later
            // ones are logged. One tree item therefore maps to one camera.
            if (m_cameras.ContainsKey(cam.Id))
                m_logger.LogWarning("Camera {Name} with id {Id} is already registered", cam.Name, cam.Id);
            else
                m_cameras.Add(cam.Id, cam);
        }
    }

    private void OnCameraSelectionChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The selection is always recomputed from the whole tree rather than updated
        // incrementally, so any checkbox change, at any depth, gives a complete list.
        SelectedCameras.Clear();

        foreach (var containerViewModel in TreeItems)
        {
            GetSelectedCameras(containerViewModel);
        }

        // Validation reads SelectedCameras, so it has to run after the list is rebuilt. With 11
        // ticked cameras it reports the too-many error.
        ValidateAllProperties();

        if (HasErrors)
        {
            m_logger.LogDebug("Camera selection has errors");
            // An invalid selection is still sent, as an empty list, so listeners clear their
            // previous selection rather than keep it.
            SelectedCameras.Clear(); // not allowed to run the search
        }

        m_logger.LogDebug("Camera selection changed to s{Cameras}", SelectedCameras);
        m_messenger.Send(new SelectedCamerasChangedMessage(SelectedCameras));
    }

    /// <summary>
    /// Get cameras from container
    /// </summary>
    /// <param name="item">Parent item</param>
    public void GetSelectedCameras(TreeItemViewModel item)
    {
        if (item == null) throw new ArgumentNullException(nameof(item));

        // Only items with these two icons count as cameras; checked containers are never added
        // themselves, only the cameras beneath them. The indexer throws if the id was not
        // collected.
        if (item.Icon == "Ptz" || item.Icon == "NonPtz")
        {
            if (item.IsChecked)
            {
                SelectedCameras.Add(m_cameras[item.Id]);
            }
        }

        foreach (var child in item.Children)
        {
            GetSelectedCameras(child);
        }
    }

    /// <summary>
    /// Check if we at least one Ixdalin camera
    /// </summary>
    /// <param name="obj">Validation object</param>
    /// <param name="context">Validation context</param>
    /// <returns>true when validation succeeded, false otherwise</returns>
    /// <exception cref="ArgumentNullException"></exception>
    public static ValidationResult ValidateCameraCount(object? obj, ValidationContext context)
    {
        if (context == null) throw new ArgumentNullException(nameof(context));

        // ReSharper disable once PossibleNullReferenceException
        CameraSelectionViewModel viewModel = (CameraSelectionViewModel)context.ObjectInstance;

        // Fails when the loaded tree holds no cameras at all, whatever is ticked.
        if (viewModel.m_cameras.Count == 0)
        {
            return new ValidationResult(Strings.CameraSelectionPageViewModel_Label_ErrorNoIxdalinCameras);
        }

        return ValidationResult.Success;
    }

    /// <summary>
    /// Check if not too many cameras are selected
    /// </summary>
    /// <param name="obj">Validation object</param>
    /// <param name="context">Validation context</param>
    /// <returns>true when validation succeeded, false otherwise</returns>
    /// <exception cref="ArgumentNullException"></exception>
    public static ValidationResult ValidateCameraSelection(object? obj, ValidationContext context)
    {
        if (context == null) throw new ArgumentNullException(nameof(context));

        // ReSharper disable once PossibleNullReferenceException
        CameraSelectionViewModel cameraSelection = (CameraSelectionViewModel)context.ObjectInstance;

        // Exactly MaxNumSelectedCameras (10) is still allowed; only 11 or more fail.
        if (cameraSelection.SelectedCameras.Count > MaxNumSelectedCameras)
        {
            return new ValidationResult(string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                Strings.CameraSelectionPageViewModel_Label_ErrorTooManyCameras,
                MaxNumSelectedCameras.ToString(System.Globalization.CultureInfo.CurrentCulture)));
        }

        return ValidationResult.Success;
    }

    /// <summary>
    /// Filter Tree View
    /// </summary>
    /// <param name="obj">tree view item</param>
    /// <returns>
    ///   <see langword="true" /> if the <paramref name="obj" /> parameter matches the filter; otherwise, <see langword="false" />.
    /// </returns>
    public bool FilterFun(object? obj)
    {
        if (obj is not TreeItemViewModel item)
        {
            return false;
        }

        // An empty FilterText matches every name, so clearing the box shows the whole tree.
        var isMatchingSelf = item.Name.IndexOf(FilterText, StringComparison.OrdinalIgnoreCase) >= 0;
        // A child of a matching container is shown too. This relies on the parent being filtered
        // first, since the parent's IsMatchingFilter flag from that pass is read here.
        var isParentMatchingFilter = item.Parent?.IsMatchingFilter ?? false;
        item.IsMatchingFilter = isMatchingSelf || isParentMatchingFilter;
        // A matching item returns at once, without recursing into its children.
        if (item.IsMatchingFilter) return item.IsMatchingFilter;

        var isChildrenMatchingFilter = false;
        // A non-matching container stays visible when any descendant matches. The short-circuit
        // stops evaluating children after the first match, so later children keep their old
        // IsMatchingFilter value until they are filtered themselves.
        foreach (var child in item.Children)
        {
            isChildrenMatchingFilter = isChildrenMatchingFilter || FilterFun(child);
        }
        return item.IsMatchingFilter || isChildrenMatchingFilter;
    }
}
