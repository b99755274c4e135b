namespace Obroria.Collections
{

    /// <summary>
    /// Specifies a string of recently used list.
    /// </summary>
    public enum RecentlyUsedListType
    {
        /// <summary>
        /// Specifies a list of file names.
        /// </summary>
        FileNames,

        /// <summary>
        /// Specifies a list of places.
        /// </summary>
        Places
    }
}
