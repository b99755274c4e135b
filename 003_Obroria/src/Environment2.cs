using System;

namespace Obroria
{
    /// <summary>
    /// Environment values beside <see cref="Environment"/>.
    /// </summary>
    public static class Environment2
    {
        /// <summary>
        /// Gets the NetBIOS name of this computer.
        /// </summary>
        public static string MachineName
        {
            get { return Environment.MachineName; }
        }
    }
}
