using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

/// <summary>
/// A node of the camera tree: a container with children, or a camera (a leaf). A leaf keeps its own
/// checked state; a container is checked when all its children are, and checking it checks them all.
/// </summary>
public partial class TreeItemViewModel : ObservableObject
{
    private bool isChecked;

    private ListCollectionView? childrenView;

    /// <summary>
    /// Initializes a new instance of the <see cref="TreeItemViewModel"/> class.
    /// </summary>
    /// <param name="id">The camera's id; empty for a container.</param>
    /// <param name="name">The name shown.</param>
    /// <param name="icon">The icon: "Ptz" or "NonPtz" for a camera, the container type otherwise.</param>
    /// <param name="parent">The parent node, or null for a root.</param>
    /// <param name="thumbnail">A preview of the camera, or null.</param>
    public TreeItemViewModel(Guid id, string name, string icon, TreeItemViewModel? parent, ThumbnailViewModel? thumbnail = null)
    {
        Id = id;
        Name = name;
        Icon = icon;
        Parent = parent;
        Thumbnail = thumbnail;
        Children.CollectionChanged += (_, e) =>
        {
            foreach (TreeItemViewModel child in e.NewItems ?? Array.Empty<TreeItemViewModel>())
            {
                child.PropertyChanged += OnChildPropertyChanged;
                child.DescendantChanged += OnChildDescendantChanged;
            }
        };
    }

    /// <summary>
    /// Raised on this node when a node anywhere below it changes; the sender is the changed node.
    /// </summary>
    public event PropertyChangedEventHandler? DescendantChanged;

    public Guid Id { get; }

    public string Name { get; }

    public string Icon { get; }

    public TreeItemViewModel? Parent { get; }

    public ThumbnailViewModel? Thumbnail { get; }

    public ObservableCollection<TreeItemViewModel> Children { get; } = [];

    /// <summary>
    /// The view of <see cref="Children"/> the tree shows; filters are set on it.
    /// </summary>
    public ListCollectionView ChildrenView => childrenView ??= new ListCollectionView(Children);

    [ObservableProperty]
    private bool isExpanded;

    /// <summary>
    /// True if the last filter run matched this node itself or one of its ancestors. Only the filter
    /// reads it, so it raises no change (a change would reach the selection handlers).
    /// </summary>
    public bool IsMatchingFilter { get; set; }

    public bool IsChecked
    {
        get => Children.Count == 0 ? isChecked : Children.All(c => c.IsChecked);
        set
        {
            if (Children.Count == 0)
            {
                SetProperty(ref isChecked, value);
                return;
            }

            // Each child reports its own change, and this node's IsChecked is raised from there.
            foreach (TreeItemViewModel child in Children)
            {
                child.IsChecked = value;
            }
        }
    }

    /// <summary>
    /// Checks the leaves below this node whose id is in <paramref name="ids"/> and unchecks the others.
    /// </summary>
    public void CheckAll(HashSet<Guid> ids)
    {
        if (Children.Count == 0)
        {
            IsChecked = ids.Contains(Id);
            return;
        }

        foreach (TreeItemViewModel child in Children)
        {
            child.CheckAll(ids);
        }
    }

    /// <summary>
    /// Adds the checked leaves of <paramref name="items"/> and their descendants to <paramref name="result"/>.
    /// </summary>
    /// <returns><paramref name="result"/>.</returns>
    public static IEnumerable<TreeItemViewModel> CollectCheckedLeaves(IEnumerable<TreeItemViewModel> items, List<TreeItemViewModel> result)
    {
        foreach (TreeItemViewModel item in items)
        {
            if (item.Children.Count == 0)
            {
                if (item.IsChecked)
                {
                    result.Add(item);
                }
            }
            else
            {
                CollectCheckedLeaves(item.Children, result);
            }
        }

        return result;
    }

    /// <summary>
    /// Filter for the tree views: a node is shown when its name contains <paramref name="text"/> (ignoring
    /// case), when an ancestor's does, or when a descendant's does. Ancestors must be filtered first.
    /// </summary>
    public static bool FilterByText(object obj, string text)
    {
        if (obj is not TreeItemViewModel item)
        {
            return false;
        }

        item.IsMatchingFilter = item.Name.Contains(text, StringComparison.OrdinalIgnoreCase) || (item.Parent?.IsMatchingFilter ?? false);
        if (item.IsMatchingFilter)
        {
            return true;
        }

        bool isDescendantMatching = false;
        foreach (TreeItemViewModel child in item.Children)
        {
            isDescendantMatching |= FilterByText(child, text);
        }

        return isDescendantMatching;
    }

    private void OnChildPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(IsChecked))
        {
            OnPropertyChanged(nameof(IsChecked));
        }

        DescendantChanged?.Invoke(sender, e);
    }

    private void OnChildDescendantChanged(object? sender, PropertyChangedEventArgs e) => DescendantChanged?.Invoke(sender, e);
}
