using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;

using Ixdalin.Dralevo.ForensicSearch.Common.Collections;
using Ixdalin.Dralevo.ForensicSearch.Common.Extensions;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

public partial class RoleConfigPageViewModel : ObservableValidator
{
	/// <summary> A snapshot of the selected cameras when this viewmodel was instantiated. </summary>
	public IEnumerable<Camera> OldSelectedCameras { get; set; } = [];

	/// <summary> The current state of the mediaserver. </summary>
	[ObservableProperty, CustomValidation(typeof(SearchTypeSelectionPageViewModel), nameof(SearchTypeSelectionPageViewModel.ValidateServerState))]
	private ServerState serverState;
	/// <summary>
	/// SelectedCameras looks up every checked leaf's Id here, so this must be filled before any
	/// leaf can be checked.
	/// </summary>
	private readonly Dictionary<System.Guid, Camera> cameras = [];
	private readonly ICameraService cameraService;
	private readonly IQueryService queryService;
	private readonly ILogger<RoleConfigPageViewModel> logger;
	private readonly ILogger<ThumbnailViewModel> thumbnailLogger;

	public LprConfigViewModel LprConfigViewModel { get; init; }

	[ObservableProperty]
	private TransitiveObservableCollection<TreeItemViewModel> treeItems = [];

	/// <summary>
	/// Empty placeholder so bindings have a view before loading replaces it.
	/// </summary>
	[ObservableProperty]
	private ListCollectionView treeItemsView = new(new List<TreeItemViewModel>());

	[ObservableProperty]
	private string filterText = string.Empty;

	public RoleConfigPageViewModel(ILogger<RoleConfigPageViewModel> logger, ILogger<ThumbnailViewModel> thumbnailLogger,
		ICameraService cameraService, IQueryService queryService,
		LprConfigViewModel lprConfigViewModel)
	{
		LprConfigViewModel = lprConfigViewModel;
		// IsDirty is computed, so a change in the plate-recognition settings has to be forwarded
		// for bindings to re-read it.
		LprConfigViewModel.PropertyChanged += (s, e) =>
		{
			if (e.PropertyName == nameof(LprConfigViewModel.IsDirty))
			{
				OnPropertyChanged(nameof(IsDirty));
			}
		};
		this.cameraService = cameraService;
		this.queryService = queryService;
		this.logger = logger;
		this.thumbnailLogger = thumbnailLogger;
	}

	/// <summary> Whether the current configuration differs from what was saved. </summary>
	public bool IsDirty => !OldSelectedCameras.SequenceEqual(SelectedCameras) || LprConfigViewModel.IsDirty;

	/// <summary> The cameras for which recording rights shall be granted. </summary>
	/// <remarks>
	/// <b>Descending</b> camera tree nodes are included (because they only signify the selection state of their ascendants).
	/// </remarks>
	public IEnumerable<TreeItemViewModel> SelectedCameraTreeItems =>
		TreeItemViewModel.CollectCheckedLeaves(TreeItems, []);

	/// <inheritdoc cref="SelectedCameraTreeItems"/>
	public IEnumerable<Camera> SelectedCameras => SelectedCameraTreeItems.Select(t => cameras[t.Id]);

	[RelayCommand]
	private async Task LoadedAsync()
	{
		// Reset everything so a repeated load starts from empty state.
		TreeItems.Clear();
		cameras.Clear();
		OnPropertyChanged(nameof(SelectedCameraTreeItems));

		// Continuations stay on the UI thread because the tree and its collection view are
		// replaced after the awaits.
		await CheckServerStateAsync().ConfigureAwait(true);

		IReadOnlyCollection<Container> rootContainers =
			await cameraService.GetCamerasAsync(Manufacturer.Ixdalin, [MetadataType.Vcd]).ConfigureAwait(true);

		// Populate camera collection
		foreach (Container cont in rootContainers)
		{
			cont.CollectCameras(cameras);
		}
		logger.LogInformation("Retrieved {NumContainers} containers with {NumCameras} total cameras", rootContainers.Count, cameras.Count);

		// Create viewmodels, convert recursively
		TreeItems = new([.. rootContainers.Select(c => c.ToTreeItemViewModel(cameraService, thumbnailLogger))]);

		// Mark cameras that have been listed as selected in the previous search
		HashSet<System.Guid> checkedIds = [.. OldSelectedCameras.Select(c => c.Id)];
		// Marking runs before the change handlers are attached, so the initial selection raises
		// one notification instead of one per leaf.
		foreach (TreeItemViewModel item in TreeItems)
		{
			item.CheckAll(checkedIds);
		}
		OnPropertyChanged(nameof(SelectedCameraTreeItems));
		OnPropertyChanged(nameof(IsDirty));

		// Monitor any change of the checked state
		TreeItems.ItemPropertyChanged += OnCameraSelectionChanged;
		// Nested leaves report through each root's DescendantChanged.
		foreach (TreeItemViewModel treeItem in TreeItems)
		{
			treeItem.DescendantChanged += OnCameraSelectionChanged;
		}

		// Create the collection view
		TreeItemsView = (ListCollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(TreeItems);
		// The filter reads FilterText each time it is evaluated, so a text change only needs a
		// refresh.
		TreeItemsView.AddFilterToAll(obj => TreeItemViewModel.FilterByText(obj, FilterText));
	}

	private async Task CheckServerStateAsync()
	{
		// Communicate with the mediaserver
		ServerState = await queryService.GetServerStateAsync().ConfigureAwait(true);

		// Validate operating state
		ValidateAllProperties();
		// ValidationErrors is computed and must be announced explicitly.
		if (HasErrors)
		{
			logger.LogWarning("Server state is erroneous: {State}", ServerState);
			OnPropertyChanged(nameof(ValidationErrors));
		}
	}

	private void OnCameraSelectionChanged(object sender, PropertyChangedEventArgs e)
	{
		if (sender is not TreeItemViewModel vm)
		{
			return;
		}

		// Skip non-leaf notifications
		if (vm.Children.Count > 0)
		{
			return;
		}
		OnPropertyChanged(nameof(SelectedCameraTreeItems));
		OnPropertyChanged(nameof(IsDirty));
		logger.LogDebug("Camera selection changed to {Cameras}", SelectedCameraTreeItems);
	}

	partial void OnFilterTextChanged(string value)
	{
		TreeItemsView.RefreshAll();
	}

	public IEnumerable<ValidationResult> ValidationErrors => GetErrors();

	[RelayCommand]
	private void ClearSelection()
	{
		logger.LogDebug("Clearing selection");
		foreach (TreeItemViewModel node in TreeItems)
		{
			// An empty set unchecks every node, and the resulting leaf notifications update
			// IsDirty.
			node.CheckAll([]);
		}
	}
}
