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
        BigEndian
    }
}
