namespace Teltonika.Firmware
{
    /// <summary>
    /// Whether the device starts in UART boot mode, as the one digit of its status reply.
    /// </summary>
    public enum UartBootModeStatusType
    {
        Disabled = 0,
        Enabled = 1
    }
}
