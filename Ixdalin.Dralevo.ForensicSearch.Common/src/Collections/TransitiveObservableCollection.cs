using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Ixdalin.Dralevo.ForensicSearch.Common.Collections;

/// <summary>
/// An observable collection that also passes on the property changes of its items: while an item
/// is in the collection, its PropertyChanged raises <see cref="ItemPropertyChanged"/>, with the
/// item as sender. Items removed, replaced or cleared are no longer listened to.
/// </summary>
/// <typeparam name="T">The item type.</typeparam>
public class TransitiveObservableCollection<T> : ObservableCollection<T>
    where T : INotifyPropertyChanged
{
    public TransitiveObservableCollection()
    {
    }

    public TransitiveObservableCollection(IEnumerable<T> items)
        : base(items)
    {
        // The base constructor copies the items without going through InsertItem.
        foreach (var item in this)
        {
            item.PropertyChanged += OnItemPropertyChanged;
        }
    }

    /// <summary>
    /// Raised when a property of an item in the collection changes; the sender is the item.
    /// </summary>
    public event PropertyChangedEventHandler? ItemPropertyChanged;

    protected override void InsertItem(int index, T item)
    {
        base.InsertItem(index, item);
        item.PropertyChanged += OnItemPropertyChanged;
    }

    protected override void RemoveItem(int index)
    {
        this[index].PropertyChanged -= OnItemPropertyChanged;
        base.RemoveItem(index);
    }

    protected override void SetItem(int index, T item)
    {
        this[index].PropertyChanged -= OnItemPropertyChanged;
        base.SetItem(index, item);
        item.PropertyChanged += OnItemPropertyChanged;
    }

    protected override void ClearItems()
    {
        foreach (var item in this)
        {
            item.PropertyChanged -= OnItemPropertyChanged;
        }

        base.ClearItems();
    }

    private void OnItemPropertyChanged(object? sender, PropertyChangedEventArgs e) => ItemPropertyChanged?.Invoke(sender, e);
}
