using System.Text;

namespace SerialPortWrapper
{
    /// <summary>
    /// The bytes of one reply, and the same bytes read as ASCII text.
    /// </summary>
    public sealed class Response
    {
        public Response(byte[] bytes)
        {
            Bytes = bytes;
        }

        public byte[] Bytes { get; }

        public string Text => Encoding.ASCII.GetString(Bytes);
    }
}
