/*
 * Tests that a serial Link opens on the port of a DeviceStandIn, exchanges
 * carriage-return-terminated text commands and framed binary requests, and refuses I/O until it is
 * opened. xUnit creates a new instance of this class for each test, so each test gets a freshly
 * started device and link, and Dispose closes both afterwards.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper;
using Stubs;
using Xunit;

namespace Configurator.Tests
{
    public class LinkTests : IDisposable
    {
        private static readonly byte[] ProtocolId = { 1, 0, 0, 0 };
        private static readonly byte[] LoginListCommandId = { 0, 0, 0, 1 };

        private readonly DeviceStandIn _device = new DeviceStandIn { Features = { "A", "B" }, LoginIds = { 7, 0x0102030405060708 } }.Start();
        private readonly Link _link = Link.SerialPort();

        private sealed class TextCommand : ICommand
        {
            /// <summary>
            /// The command is sent as ASCII with a carriage return appended, which ends each line
            /// the device reads.
            /// </summary>
            public TextCommand(string text) { Bytes = Encoding.ASCII.GetBytes(text + "\r"); }
            public byte[] Bytes { get; }
        }

        public void Dispose()
        {
            _link.Close();
            _device.Dispose();
        }

        /// <summary>
        /// Each access creates a new token that cancels after 5000 ms, so a call that hangs fails
        /// the test instead of blocking it.
        /// </summary>
        private static CancellationToken Soon => new CancellationTokenSource(5000).Token;

        [Fact]
        public async Task TextRepliesEndAtTheirMarkerOrAtAPause()
        {
            Assert.True((await _link.OpenAsync(_device.PortPath, Soon)).IsSuccess);
            Assert.True(_link.Connected);

            await _link.WriteAsync(new TextCommand("cfg_connect"), Soon);
            // This read is given the reply's own closing bytes as its end marker, while the later
            // reads pass null and rely on a pause in the incoming data.
            var connect = await _link.ReadAsync(Soon, Encoding.ASCII.GetBytes("<CFG_CONNECT>\r"));
            await _link.WriteAsync(new TextCommand("cfg_info"), Soon);
            var info = await _link.ReadAsync(Soon, null);
            await _link.WriteAsync(new TextCommand("cfg_info"), Soon);
            var again = await _link.ReadAsync(Soon, null);

            Assert.Equal("<CFG_CONNECT>\r", connect.Value.Text);
            Assert.Equal("<CFG_INFO>FEATURES:A,B\r", info.Value.Text);
            // Sending cfg_info twice checks that the first read took the whole reply and left
            // nothing behind. The null-conditional lets a missing value fail the comparison
            // instead of throwing.
            Assert.Equal(info.Value.Text, again.Value?.Text);
        }

        [Fact]
        public async Task FramedReadChecksTheIdsOfTheReply()
        {
            await _link.OpenAsync(_device.PortPath, Soon);
            // The request is the protocol id, then the command id, then six more bytes. It is sent
            // twice so that the second reply can be read against a different command id.
            var request = ProtocolId.Concat(LoginListCommandId).Concat(new byte[] { 0, 0, 0, 0, 0, 2 }).ToArray();

            await _link.WriteAsync(request, 0, request.Length, Soon);
            var reply = await _link.ReadAsync(ProtocolId, LoginListCommandId, Soon);
            await _link.WriteAsync(request, 0, request.Length, Soon);
            // The test expects a reply whose command id differs from the one requested to yield no
            // value.
            var wrongId = await _link.ReadAsync(ProtocolId, new byte[] { 0, 0, 0, 2 }, Soon);

            var bytes = reply.Value.Bytes;
            Assert.Equal(1, EndianBitConverter.ToUInt16(bytes, 8));
            Assert.Equal(18, EndianBitConverter.ToUInt16(bytes, 10));
            Assert.Equal(2, EndianBitConverter.ToUInt16(bytes, 12));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, bytes.Skip(22).Take(8));
            // The expected length of 32 is 12 plus the 18 and 2 read at offsets 10 and 12. The
            // second login id, 0x0102030405060708, appears as bytes 1 through 8 starting at offset
            // 22.
            Assert.Equal(12 + 18 + 2, bytes.Length);
            Assert.True(wrongId.HasNoValue);
        }

        [Fact]
        public async Task RawBytesGoThroughAnOpenLinkOnly()
        {
            var buffer = new byte[64];
            // Before OpenAsync, failures show in the return values: a write returns false and a
            // read returns -1.
            Assert.False(await _link.WriteAsync(buffer, 0, 1, Soon));
            Assert.Equal(-1, await _link.ReadAsync(buffer, 0, 1, Soon));

            await _link.OpenAsync(_device.PortPath, Soon);
            var request = Encoding.ASCII.GetBytes("uart_boot_status\r");
            Assert.True(await _link.WriteAsync(request, 0, request.Length, Soon));
            int count = 0, read;
            // Reads continue until 20 bytes, the length of the expected reply, have arrived or a
            // read returns zero or less. Each read appends after the bytes already collected.
            while (count < 20 && (read = await _link.ReadAsync(buffer, count, buffer.Length - count, Soon)) > 0)
                count += read;

            Assert.Equal("<UART_BOOT_STATUS>0\r", Encoding.ASCII.GetString(buffer, 0, count));
        }

        [Fact]
        public async Task OpeningAPathThatIsNoPortFails()
        {
            var result = await _link.OpenAsync("/nonexistent/port", Soon);

            Assert.True(result.IsFailure);
            // The test expects a failed open to name the path in its error and to leave no link
            // created.
            Assert.Contains("/nonexistent/port", result.Error);
            Assert.False(_link.LinkCreated);
        }
    }
}
