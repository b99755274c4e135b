namespace Obroria
{
    /// <summary>
    /// Represents the byte order.
    /// </summary>
    public enum ByteOrder
    {
        /// <summary>
        /// Little endian.
        /// </summary>
        LittleEndian,

        /// <summary>
        /// Big endian.
        /// </summary>
        BigEndian,

        /// <summary>
        /// Least significant byte first (same as <see cref="LittleEndian"/>).
        /// </summary>
        LeastFirst = LittleEndian,

        /// <summary>
        /// Most significant byte first (same as <see cref="BigEndian"/>).
        /// </summary>
        MostFirst = BigEndian
    }
}
