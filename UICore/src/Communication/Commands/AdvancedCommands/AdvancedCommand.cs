using System;
using System.Buffers.Binary;
using System.Linq;
using SerialPortWrapper;
using UI.Core.Helpers.Enums.AdvancedCommand;

namespace UI.Core.Communication.Commands.AdvancedCommands
{
    /// <summary>
    /// A framed command: a 12-byte big-endian header (protocol id, command id, argument, data
    /// length), the data, and the 2-byte sum of all bytes before it.
    /// </summary>
    public sealed class AdvancedCommand : ICommand
    {
        private const int HeaderLength = 12;

        public AdvancedCommand(byte[] protocolId, CommandId commandId, int argument, byte[] data)
        {
            data ??= Array.Empty<byte>();
            var bytes = new byte[HeaderLength + data.Length + 2];
            protocolId.CopyTo(bytes, 0);
            BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(4), (int)commandId);
            BinaryPrimitives.WriteUInt16BigEndian(bytes.AsSpan(8), (ushort)argument);
            BinaryPrimitives.WriteUInt16BigEndian(bytes.AsSpan(10), (ushort)data.Length);
            data.CopyTo(bytes, HeaderLength);
            BinaryPrimitives.WriteUInt16BigEndian(bytes.AsSpan(HeaderLength + data.Length), (ushort)bytes.Sum(x => x));

            ProtocolId = protocolId;
            CommandId = bytes[4..8];
            Bytes = bytes;
        }

        /// <summary>
        /// Header bytes 0 to 3, which the reply echoes.
        /// </summary>
        public byte[] ProtocolId { get; }

        /// <summary>
        /// Header bytes 4 to 7, which the reply echoes.
        /// </summary>
        public byte[] CommandId { get; }

        public byte[] Bytes { get; }
    }
}
