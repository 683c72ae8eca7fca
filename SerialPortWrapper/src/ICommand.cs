/*
 * A command gives the writer nothing but the bytes to send.
 */
namespace SerialPortWrapper
{
    public interface ICommand
    {
        byte[] Bytes { get; }
    }
}
