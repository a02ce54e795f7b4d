namespace Ixdalin.Dralevo.Common.Extensions;

/// <summary>
/// Extensions for <see cref="ICollection{T}"/>.
/// </summary>
public static class ICollectionExtensions
{
    /// <summary>
    /// Adds each of <paramref name="items"/> to <paramref name="collection"/>, in order, through
    /// the collection's own Add (so an observable collection reports each item, a set skips
    /// items it already holds, and a dictionary throws on a key it already holds).
    /// </summary>
    public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            collection.Add(item);
        }
    }
}
