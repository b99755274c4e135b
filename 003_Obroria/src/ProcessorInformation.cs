namespace Obroria
{
    using System.Management;

    /// <summary>Provides information about a processor.</summary>
    public struct ProcessorInformation
    {
        /// <summary>Initialises a new instance of the <see cref="ProcessorInformation"/> struct.</summary>
        public ProcessorInformation(ManagementObject processor)
        {
            // The casts require the WMI object to provide these properties with exactly these
            // types. A null or differently typed value throws here.
            this._name = (string)processor.Properties["Name"].Value;
            // MaxClockSpeed is unboxed as uint first and then converted to int, because a direct
            // unbox to int would fail.
            this._clockSpeed = (int)(uint)processor.Properties["MaxClockSpeed"].Value;
            // L2CacheSize goes through the same uint-to-int conversion.
            this._level2CacheSize = (int)(uint)processor.Properties["L2CacheSize"].Value;
            // CurrentClockSpeed reflects the moment of construction and is not refreshed later.
            this._currentClockSpeed = (int)(uint)processor.Properties["CurrentClockSpeed"].Value;
        }

        #region Public Properties

        /// <summary>Gets the name of the processor.</summary>
        /// <value>The name of the processor.</value>
        public string Name { get { return this._name; } }

        /// <summary>Gets the maximum reported speed of the processor, in MHz.</summary>
        /// <value>The maximum speed of the processor, in MHz.</value>
        public int ClockSpeed { get { return this._clockSpeed; } }

        /// <summary>Gets the size of the secondary (L2) memory cache.</summary>
        /// <value>The size of the secondary (L2) memory cache.</value>
        public int Level2CacheSize { get { return this._level2CacheSize; } }

        /// <summary>Gets the current reported speed of the processor, in MHz.</summary>
        /// <value>The current speed of the processor, in MHz.</value>
        public int CurrentClockSpeed { get { return this._currentClockSpeed; } }
        #endregion

        /// <summary>
        /// The struct is a snapshot, so its fields never change after construction.
        /// </summary>
        private string _name;
        private int _clockSpeed;
        private int _level2CacheSize;
        private int _currentClockSpeed;
    }
}
