namespace UI.Core.Conventions
{
    /// <summary>
    /// Feature names that a device reports.
    /// </summary>
    public static class DeviceParameterGroups
    {
        public const string HwBluetoothLine = "HW_BLUETOOTH_LINE";
    }
}
