/*
 * Line-end strings and the 1 MiB (1048576-byte) receive buffer size used by SerialPortReader.
 */
namespace SerialPortWrapper
{
    public static class Constants
    {
        public const string Cr = "\r";
        public const string Lf = "\n";
        public const string CrLf = "\r\n";
        public const int ReadBufferSize = 1048576;
    }
}
