/*
 * The kinds of link an ILink reports: serial or Bluetooth.
 */
namespace SerialPortWrapper
{
    public enum LinkType
    {
        Serial,
        BlueTooth
    }
}
