using System.ComponentModel;
using Ixdalin.Dralevo.ForensicSearch.Common.Collections;

namespace ForensicSearch.Tests.Common;

public class TransitiveObservableCollectionTests
{
    private sealed class Item : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public void Change() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
    }

    [Fact]
    public void Passes_on_changes_of_items_added_later_and_not_of_removed_items()
    {
        Item kept = new(), removed = new();
        var collection = new TransitiveObservableCollection<Item>();
        var senders = new List<object?>();
        collection.ItemPropertyChanged += (sender, _) => senders.Add(sender);

        collection.Add(kept);
        collection.Add(removed);
        collection.Remove(removed);
        kept.Change();
        removed.Change();

        Assert.Equal([kept], senders);
    }
}
