namespace Obroria.DeviceCommunication
{
    /// <summary>
    /// A device reached through a <see cref="DeviceCommunication.DeviceDriver"/>.
    /// </summary>
    public abstract class DeviceBase
    {
        protected DeviceBase(DeviceDriver deviceDriver)
        {
            DeviceDriver = deviceDriver;
        }

        public DeviceDriver DeviceDriver { get; private set; }
    }
}
