/*
 * A device link opened by address and exposing its stream, with raw reads and writes, reads that
 * return a Response ending at a marker or framed by protocol and command ids, and writes of an
 * ICommand.
 */
using System.Threading;
using System.Threading.Tasks;
using Configurator.Shared.Functional;

namespace SerialPortWrapper
{
    public interface ILink
    {
        string Address { get; }

        bool LinkCreated { get; }

        bool Connected { get; }

        System.IO.Stream Stream { get; }

        LinkType LinkType { get; }

        Task<Result> OpenAsync(string address, CancellationToken cancellationToken);

        void Close();

        Task<int> ReadAsync(byte[] array, int offset, int count, CancellationToken cancellationToken);

        Task<Maybe<Response>> ReadAsync(CancellationToken cancellationToken, byte[] expectedEnd = null);

        Task<Maybe<Response>> ReadAsync(byte[] protocolId, byte[] commandId, CancellationToken cancellationToken);

        Task<bool> WriteAsync(byte[] array, int offset, int count, CancellationToken cancellationToken);

        Task<Result> WriteAsync(ICommand command, CancellationToken cancellationToken);
    }

    /// <summary>
    /// ConnectionType is separate from LinkType, though both name the same two kinds.
    /// </summary>
    public enum ConnectionType
    {
        Com,
        BlueTooth
    }
}
