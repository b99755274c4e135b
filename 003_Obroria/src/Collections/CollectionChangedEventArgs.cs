namespace Obroria.Collections
{
    /// <summary>
    /// Represents the method that will handle the <see cref="CollectionChangedEventArgs<T>Changed"/> event.
    /// </summary>
    public delegate void CollectionChangedEventHandler<T>(object sender, CollectionChangedEventArgs<T> e);




}
