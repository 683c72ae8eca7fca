/*
 * Wraps a System.IO.Ports.SerialPort as an ILink, and the two factory methods differ only in the
 * LinkType they record. OpenAsync must run first: it creates the port from the address and opens
 * it. Reads and writes then hand the current port to the shared SerialPortReader and
 * SerialPortWriter. The response and command overloads check Connected first, and without an open
 * port they return at once with a Maybe made from null or a "Not connected" failure; the raw byte
 * overloads pass the port on unchecked. Close disposes the port and drops it, so LinkCreated and
 * Connected turn false.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Shared.Functional;

namespace SerialPortWrapper
{
    /// <summary>
    /// A link over a serial port; a Bluetooth link is the serial port of its paired device.
    /// </summary>
    public sealed class Link : ILink
    {
        private readonly SerialPortReader _reader = new SerialPortReader();
        private readonly SerialPortWriter _writer = new SerialPortWriter();
        private System.IO.Ports.SerialPort _port;

        private Link(LinkType linkType)
        {
            LinkType = linkType;
        }

        public static Link SerialPort() => new Link(LinkType.Serial);

        public static Link BlueTooth() => new Link(LinkType.BlueTooth);

        public string Address { get; private set; }

        public bool LinkCreated => _port != null;

        public bool Connected => _port != null && _port.IsOpen;

        public Stream Stream => _port?.BaseStream;

        public LinkType LinkType { get; }

        public Task<Result> OpenAsync(string address, CancellationToken cancellationToken)
        {
            Address = address;
            _port = new System.IO.Ports.SerialPort(address);
            try
            {
                // The port opens synchronously; the token is never consulted and the returned task
                // is already complete.
                _port.Open();
                return Task.FromResult(Result.Ok());
            }
            catch (Exception e)
            {
                // Dropping the failed port here leaves LinkCreated false after a failed open,
                // which the connection tests check.
                Close();
                return Task.FromResult(Result.Fail($"Failed to open {address}: {e.Message}"));
            }
        }

        public void Close()
        {
            _port?.Dispose();
            _port = null;
        }

        public Task<int> ReadAsync(byte[] array, int offset, int count, CancellationToken cancellationToken)
        {
            return _reader.ReadAsync(_port, array, offset, count, cancellationToken);
        }

        public Task<Maybe<Response>> ReadAsync(CancellationToken cancellationToken, byte[] expectedEnd = null)
        {
            return Connected ? _reader.ReadAsync(_port, cancellationToken, expectedEnd) : Task.FromResult<Maybe<Response>>(null);
        }

        public Task<Maybe<Response>> ReadAsync(byte[] protocolId, byte[] commandId, CancellationToken cancellationToken)
        {
            return Connected ? _reader.ReadAsync(_port, protocolId, commandId, cancellationToken) : Task.FromResult<Maybe<Response>>(null);
        }

        public Task<bool> WriteAsync(byte[] array, int offset, int count, CancellationToken cancellationToken)
        {
            return _writer.WriteAsync(_port, array, offset, count, cancellationToken);
        }

        public Task<Result> WriteAsync(ICommand command, CancellationToken cancellationToken)
        {
            return Connected ? _writer.WriteAsync(_port, command, cancellationToken) : Task.FromResult(Result.Fail("Not connected"));
        }
    }
}
