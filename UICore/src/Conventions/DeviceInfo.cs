using System.Collections.Generic;

namespace UI.Core.Conventions
{
    /// <summary>
    /// What the device tells of itself.
    /// </summary>
    public sealed class DeviceInfo
    {
        public DeviceInfo(FwHwFeatures fwHwFeatures)
        {
            FwHwFeatures = fwHwFeatures;
        }

        public FwHwFeatures FwHwFeatures { get; }

        /// <summary>
        /// Set only for a device with the Bluetooth hardware feature.
        /// </summary>
        public string BlueFirmwareVersion { get; set; }
    }

    /// <summary>
    /// The names of the firmware and hardware features of a device.
    /// </summary>
    public sealed class FwHwFeatures : HashSet<string>
    {
        public FwHwFeatures(IEnumerable<string> names) : base(names)
        {
        }

        public bool HasFeature(string group) => Contains(group);
    }
}
