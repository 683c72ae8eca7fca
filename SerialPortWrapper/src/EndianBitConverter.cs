using System;
using System.Buffers.Binary;

namespace SerialPortWrapper
{
    /// <summary>
    /// Reads numbers in the device's byte order, big-endian, whatever the machine's order is.
    /// </summary>
    public static class EndianBitConverter
    {
        public static ushort ToUInt16(byte[] bytes, int index)
        {
            return BinaryPrimitives.ReadUInt16BigEndian(bytes.AsSpan(index));
        }
    }
}
