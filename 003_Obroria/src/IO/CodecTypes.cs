namespace Obroria.IO
{

    /// <summary>
    /// Specifies whether a stream work as a encoder and decoder.
    /// </summary>
    [System.Flags]
    public enum CodecTypes : int
    {
        /// <summary>
        /// Indicates that the stream supports encode data (compression).
        /// </summary>
        Encoder = 0x0001,

        /// <summary>
        /// Indicates that the stream supports decode data (decompression).
        /// </summary>
        Decoder = 0x0002

    }


    /// <summary>
    /// Specifies for which direction a stream should be opened.
    /// </summary>
    public enum StreamDirection
    {
        /// <summary>
        /// Specifies, that the stream should be opened for read access (prepare decompression).
        /// </summary>
        Read,

        /// <summary>
        /// Specifies, that the stream should be opened for write access (prepare compression).
        /// </summary>
        Write
    }
}
