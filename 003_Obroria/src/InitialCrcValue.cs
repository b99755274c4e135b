namespace Obroria
{
    /// <summary>
    /// Represents the CRC (Cyclic Redundancy Check) initial value.
    /// </summary>
    public enum InitialCrcValue
    {
        /// <summary>
        /// Represents the value zero.
        /// </summary>
        Zeros = 0,

        /// <summary>
        /// Represents the value 65535.
        /// </summary>
        NonZero1 = 0xffff,

        /// <summary>
        /// Represents the value 7439.
        /// </summary>
        NonZero2 = 0x1d0f
    }
}
