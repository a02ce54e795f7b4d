using System.Windows.Data;
using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Extensions;

/// <summary>
/// Collection view extensions
/// </summary>
public static class CollectionViewExtensions
{
    /// <summary>
    /// View all children recursively and invoke filtering
    /// </summary>
    /// <param name="view">View to apply changes to</param>
    /// <param name="predicate">Predicate used to filter the view</param>
    /// <exception cref="ArgumentNullException">Some parameter is <c>null</c></exception>
    public static void AddFilterToAll(this CollectionView view, Predicate<object> predicate)
    {
        if (view == null)
            throw new ArgumentNullException(nameof(view));

        // Set before the loop, so it sees only root items the predicate accepts; subtrees under
        // hidden roots keep their previous filter. A null predicate clears filtering.
        view.Filter = predicate;

        foreach (object item in view)
        {
            var check = item as TreeItemViewModel;

            if (check == null)
                continue;

            AddFilterRecursively(check, predicate);
        }
    }

    /// <summary>
    /// View all children recursively and invoke refresh
    /// </summary>
    /// <param name="view">View to apply changes to</param>
    /// <exception cref="ArgumentNullException">Some parameter is <c>null</c></exception>
    public static void RefreshAll(this CollectionView view)
    {
        if (view == null)
            throw new ArgumentNullException(nameof(view));

        // Refresh runs first, so only roots still visible afterwards get their subtrees refreshed.
        view.Refresh();

        foreach (object item in view)
        {
            var check = item as TreeItemViewModel;

            if (check == null)
                continue;

            RefreshRecursively(check);
        }
    }

    /// <summary>
    /// Call refresh on all children
    /// </summary>
    /// <param name="vm">Child view model to refresh</param>
    private static void RefreshRecursively(TreeItemViewModel vm)
    {
        vm.ChildrenView.Refresh();

        // Walks Children, not ChildrenView, so hidden children are refreshed too. Recursion depth
        // equals tree depth.
        foreach (TreeItemViewModel item in vm.Children)
            RefreshRecursively(item);
    }

    /// <summary>
    /// Add a filter to all children (recursively)
    /// </summary>
    /// <param name="vm">View model to apply filter to</param>
    /// <param name="predicate">Predicate used to filter the view</param>
    private static void AddFilterRecursively(TreeItemViewModel vm, Predicate<object> predicate)
    {
        vm.ChildrenView.Filter = predicate;

        // Each child is cast to TreeItemViewModel; any other item type throws
        // InvalidCastException.
        foreach (TreeItemViewModel item in vm.Children)
            AddFilterRecursively(item, predicate);
    }
}
