namespace Obroria.Common.Remote
{
    /// <summary>
    /// Represents the channel type.
    /// </summary>
    public enum ChannelType
    {
        /// <summary>
        /// Tcp channel.
        /// </summary>
        Tcp,

        /// <summary>
        /// IPC channel.
        /// </summary>
        Ipc
    }
}
