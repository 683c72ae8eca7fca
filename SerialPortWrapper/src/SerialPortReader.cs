/*
 * Reads from a SerialPort's base stream in three ways: free-form replies that end at an end marker
 * or at a 200 ms pause, framed packets made of a 12-byte header and a body whose size the header
 * gives, and raw reads into a caller's buffer. The framed read fills the header and then the body
 * through ReadAdvancedAsync, which repeats the cancellable stream read until each part is full. It
 * checks the header with ValidateProtocolHeader before trusting its length field. Read errors are
 * caught, logged and returned as null or -1.
 */
using NLog;
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Shared.Functional;

namespace SerialPortWrapper
{
    internal sealed class SerialPortReader
    {
        /// <summary>
        /// Each free-form read on this instance reuses this buffer from index 0, and the bytes are
        /// copied into a new array before the reply is returned.
        /// </summary>
        private readonly byte[] _readBuffer = new byte[Constants.ReadBufferSize];

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Reads until the reply ends with expectedEnd, or, with no end marker, until a 200 ms
        /// pause after at least one byte. Returns null when the token is cancelled or a read fails.
        /// </summary>
        public async Task<Maybe<Response>> ReadAsync(
            SerialPort serialPort,
            CancellationToken cancellationToken,
            byte[] expectedEnd)
        {
            // bytesCount is both the total received so far and the index where the next read
            // writes, so each read appends after the one before.
            var bytesCount = 0;
            var stream = serialPort.BaseStream;
            var port = serialPort.PortName;
            // Linked to the caller's token, so the pause branch can cancel just the outstanding
            // read while the caller's cancellation still reaches it.
            using var pendingRead = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            // read to end of stream
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // The delay is the pause detector; when it wins the race, the pending read is
                    // awaited below, or cancelled when the pause ends the read, so no bytes are lost.
                    var waitTask = Task.Delay(200, cancellationToken);
                    var resultTask = stream.ReadAsync(_readBuffer, bytesCount, _readBuffer.Length - bytesCount, pendingRead.Token);
                    await Task.WhenAny(resultTask, waitTask).ConfigureAwait(false);
                    // A delay cancelled by the caller also counts as completed, so cancellation
                    // enters this branch as well.
                    if (waitTask.IsCompleted)
                    {
                        // Only a reply without an end marker may finish on a pause; with a marker,
                        // a pause falls through to wait on the same read.
                        if (expectedEnd == null || expectedEnd.Length == 0)
                        {
                            Log.Debug("End of data not expected. Reading completed. Got " + bytesCount + " bytes.");

                            // A pause before the first byte is not an end; control falls through
                            // and keeps waiting on the same read.
                            if (bytesCount != 0)
                            {
                                pendingRead.Cancel();
                                // Awaiting through ContinueWith turns a cancelled or faulted read
                                // into 0 bytes instead of an exception, while bytes the read did
                                // deliver are still counted.
                                bytesCount += await resultTask.ContinueWith(x => x.IsCompletedSuccessfully ? x.Result : 0).ConfigureAwait(false);
                                break;
                            }
                        }
                    }
                    // Reached when the read beat the delay, or when a pause does not end the
                    // reply; either way the read's byte count is appended.
                    bytesCount += await resultTask.ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // A read error, or cancellation, ends the read without a reply.
                    Log.Error($"({port}) Error while reading: {ex}");
                    return null;
                }

                // Only the tail of everything received is compared, so a marker followed by more
                // bytes in the same chunk does not end the read; e.g. with end bytes 0x0D 0x0A and
                // 7 bytes received, offset is 5, so bytes 5 and 6 must match.
                if (expectedEnd != null && expectedEnd.Length > 0 && bytesCount >= expectedEnd.Length)
                {
                    var detected = true;
                    var offset = bytesCount - expectedEnd.Length;

                    for (var i = 0; i < expectedEnd.Length; i++)
                    {
                        if (expectedEnd[i] != _readBuffer[offset + i])
                            detected = false;
                    }

                    if (detected)
                        break;
                }
            }

            // Cancellation overrides any bytes already gathered: null is returned even when data
            // arrived.
            if (cancellationToken.IsCancellationRequested)
            {
                Log.Error($"({port}) Failed to read. Reason : Timeout");
                return null;
            }

            var resultBytes = new byte[bytesCount];
            Buffer.BlockCopy(_readBuffer, 0, resultBytes, 0, bytesCount);
            Log.Debug($"Port {port} - received {bytesCount} bytes");
            Log.Debug(Encoding.ASCII.GetString(resultBytes));
            return new Response(resultBytes);
        }

        public async Task<Maybe<Response>> ReadAsync(
            SerialPort serialPort,
            byte[] protocolId, byte[] requestId,
            CancellationToken cancellationToken)
        {
            try
            {
                // As read here, header bytes from 0 are matched to protocolId, bytes from 4 to
                // requestId, and bytes 10 and 11 hold the body length.
                const int protocolHeaderLength = 12;
                var protocolHeader = new byte[protocolHeaderLength];

                await ReadAdvancedAsync(serialPort.BaseStream, protocolHeader, 0, protocolHeader.Length, cancellationToken)
                    .ConfigureAwait(false);

                if (!ValidateProtocolHeader(serialPort, protocolId, requestId, cancellationToken, protocolHeader))
                    return null;

                var infoSizeBytes = new byte[2];
                Buffer.BlockCopy(protocolHeader, 10, infoSizeBytes, 0, infoSizeBytes.Length);
                // The length is an unsigned 16-bit value, so it ranges from 0 to 65535.
                var requestedDataSize = EndianBitConverter.ToUInt16(infoSizeBytes, 0);

                // The body is the announced length plus two more bytes; e.g. a length of 20 reads
                // 22 body bytes, giving a 34-byte packet.
                var body = new byte[requestedDataSize + 2];

                await ReadAdvancedAsync(serialPort.BaseStream, body, 0, body.Length, cancellationToken)
                    .ConfigureAwait(false);

                // ReadAdvancedAsync stops early on cancellation, so this check keeps a partly
                // filled body from being returned.
                if (cancellationToken.IsCancellationRequested)
                {
                    Log.Error($"Failed to read from : {serialPort.PortName}. Reason : Timeout");
                    return null;
                }

                // The packet is returned as received: header first, then body.
                var responsePacket = new byte[protocolHeader.Length + body.Length];
                Buffer.BlockCopy(protocolHeader, 0, responsePacket, 0, protocolHeader.Length);
                Buffer.BlockCopy(body, 0, responsePacket, protocolHeaderLength, body.Length);
                Log.Debug(BitConverter.ToString(responsePacket));
                return new Response(responsePacket);
            }
            catch (TimeoutException)
            {
                // A TimeoutException gets its own log reason; any other exception logs its
                // message, and both end with null.
                Log.Error($"Failed to read from : {serialPort.PortName}. Reason : Timeout");
            }
            catch (Exception e)
            {
                Log.Error($"Failed to read from : {serialPort.PortName}. Reason : {e.Message}");
            }

            return null;
        }

        /// <summary>
        /// Returns -1 for a missing or closed port or a failed read, which keeps those cases apart
        /// from a read that returns 0.
        /// </summary>
        public async Task<int> ReadAsync(
            SerialPort port,
            byte[] array, int offset, int count,
            CancellationToken cancellationToken)
        {
            if (port == null || !port.IsOpen)
                return -1;

            try
            {
                return await port.BaseStream.ReadAsyncWithCancellation(array, offset, count, cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to read from : {port.PortName}. Reason : {ex}");
                return -1;
            }
        }

        /// <summary>
        /// Asks each pass only for the bytes still missing, at offset plus bytesRead, until count
        /// bytes arrive or the token is cancelled, then returns the total gathered.
        /// </summary>
        private async Task<int> ReadAdvancedAsync(
            System.IO.Stream stream,
            byte[] buffer, int offset, int count,
            CancellationToken cancellationToken)
        {
            var bytesRead = 0;

            while (!cancellationToken.IsCancellationRequested && bytesRead < count)
            {
                bytesRead += await stream
                    .ReadAsyncWithCancellation(buffer, offset + bytesRead, count - bytesRead, cancellationToken)
                    .ConfigureAwait(false);
            }

            return bytesRead;
        }

        /// <summary>
        /// The protocol id is checked before the request id, so a wrong protocol id is the one
        /// reported even when both differ; each mismatch, or cancellation, logs an error and
        /// returns false.
        /// </summary>
        private static bool ValidateProtocolHeader(
            SerialPort serialPort,
            byte[] protocolId, byte[] requestId,
            CancellationToken cancellationToken,
            byte[] protocolHeader)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                Log.Error($"Failed to read from : {serialPort.PortName}. Reason : Timeout");
                return false;
            }

            if (!Helpers.CompareSequence(protocolHeader, protocolId, 0))
            {
                var receivedProtocolId = new byte[4];
                Buffer.BlockCopy(protocolHeader, 0, receivedProtocolId, 0, 4);
                Log.Error(
                    $"Invalid response from device. Protocol header contains invalid protocol Id. Protocol header: {BitConverter.ToString(protocolHeader)}, expected protocol Id: {BitConverter.ToString(protocolId)}, received protocol Id: {BitConverter.ToString(receivedProtocolId)}");
                return false;
            }

            if (Helpers.CompareSequence(protocolHeader, requestId, 4))
                return true;

            var receivedRequestId = new byte[4];
            Buffer.BlockCopy(protocolHeader, 4, receivedRequestId, 0, 4);
            Log.Error(
                $"Invalid response from device. Protocol header contains invalid protocol Id. Protocol header: {BitConverter.ToString(protocolHeader)}, expected protocol Id: {BitConverter.ToString(requestId)}, received protocol Id: {BitConverter.ToString(receivedRequestId)}");

            return false;
        }
    }
}
