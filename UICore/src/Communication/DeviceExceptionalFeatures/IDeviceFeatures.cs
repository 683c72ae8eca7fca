using System.Collections.Generic;
using SerialPortWrapper;

namespace UI.Core.Communication.DeviceExceptionalFeatures
{
    /// <summary>
    /// What sets a device apart from the others.
    /// </summary>
    public interface IDeviceFeatures
    {
        /// <summary>
        /// Store timeouts in milliseconds for the link types that need their own.
        /// </summary>
        IDictionary<LinkType, int> StoreConfigurationTimeouts();
    }

    /// <summary>
    /// A device with no exceptional features.
    /// </summary>
    public sealed class DefaultDeviceFeatures : IDeviceFeatures
    {
        public IDictionary<LinkType, int> StoreConfigurationTimeouts() => new Dictionary<LinkType, int>();
    }
}
