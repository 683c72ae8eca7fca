/*
 * Sends bytes to a SerialPort's base stream in two ways. A command write first clears both port
 * buffers, flushes, writes the command bytes, flushes again and returns a Result carrying any
 * exception message. A raw write goes through the cancellable write operator and reports only
 * success or failure.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Shared.Functional;
using NLog;

namespace SerialPortWrapper
{
    internal sealed class SerialPortWriter
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public async Task<Result> WriteAsync(SerialPort port, ICommand command, CancellationToken cancellationToken)
        {
            // The command is logged as hex every time, and as ASCII text only when no byte is
            // above 127.
            Log.Debug(
                $"({port.PortName}) Writing command {command.GetType().Name} {(command.Bytes.Any(x => x > 127) ? string.Empty : Encoding.ASCII.GetString(command.Bytes))} ({BitConverter.ToString(command.Bytes)})");
            try
            {
                // Dropping unread input here means a read that follows sees only bytes arriving
                // after this write starts.
                port.DiscardOutBuffer();
                port.DiscardInBuffer();
                var toSend = command.Bytes;
                var stream = port.BaseStream;
                await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
                await stream.WriteAsync(toSend, 0, toSend.Length, cancellationToken).ConfigureAwait(false);
                await stream.FlushAsync(cancellationToken).ConfigureAwait(false);

                return Result.Ok();
            }
            catch (Exception e)
            {
                return Result.Fail(e.Message);
            }
        }

        /// <summary>
        /// Returns false for a missing or closed port or for any exception, cancellation included,
        /// and true once the write completes.
        /// </summary>
        public async Task<bool> WriteAsync(
            SerialPort port,
            byte[] array, int offset, int count,
            CancellationToken cancellationToken)
        {
            if (port == null || !port.IsOpen)
                return false;

            try
            {
                await port.BaseStream.WriteAsyncWithCancellation(array, offset, count, cancellationToken)
                    .ConfigureAwait(false);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
