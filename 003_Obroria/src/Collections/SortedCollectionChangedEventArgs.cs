namespace Obroria.Collections
{
    /// <summary>
    /// Represents the method that will handle the
    /// SortedCollectionBase(TKey, TValue).CollectionChanged event.
    /// </summary>
    public delegate void SortedCollectionChangedEventHandler<TKey, TValue>(
        object sender, SortedCollectionChangedEventArgs<TKey, TValue> e);
}
