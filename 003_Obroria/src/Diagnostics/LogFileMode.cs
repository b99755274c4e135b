using Obroria.Common;

namespace Obroria.Diagnostics
{
    /// <summary>
    /// Specifies the mode of appending messages to disk.
    /// </summary>
    public enum LogFileMode
    {
        /// <summary>
        /// If specified, each is prefixed by a timestamp formatted as "yyyy-MM-dd HH:mm:ss.000".
        /// </summary>
        Override,

        /// <summary>
        /// Specifies if file exists data adding like normal text file.
        /// </summary>
        Append,

        /// <summary>
        /// If specified, each is prefixed with an information about a session, process and thread identifier.
        /// </summary>
        Indexed,

        /// <summary>
        /// Logging is executed withot a file, so no file will be created.
        /// </summary>
        NoFile
    }



}
