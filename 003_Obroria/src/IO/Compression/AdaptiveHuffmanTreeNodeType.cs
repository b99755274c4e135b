namespace Obroria.IO.Compression
{
    
    /// <summary>
    /// The types of <see cref="AdaptiveHuffmanTreeNode"/>.
    /// </summary>
    internal enum AdaptiveHuffmanTreeNodeType
    {
        Nyt,
        EndOfStream,
        Value,
        Internal
    }
}
