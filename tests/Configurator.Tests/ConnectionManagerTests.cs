using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper;
using Stubs;
using Teltonika.Firmware;
using UI.Core.Communication.Commands;
using UI.Core.Communication.ConnectionManagers;
using UI.Core.Communication.DeviceExceptionalFeatures;
using UI.Core.Conventions;
using UI.Core.DeviceDataExport;
using Xunit;

namespace Configurator.Tests
{
    public class ConnectionManagerTests : IDisposable
    {
        private static readonly CancellationToken None = CancellationToken.None;
        private DeviceStandIn _device;

        public void Dispose()
        {
            _device?.Dispose();
        }

        private string Start(DeviceStandIn device)
        {
            _device = device.Start();
            return _device.PortPath;
        }

        private async Task<ConnectionManager> Connected(DeviceStandIn device, bool blueTooth = false)
        {
            var manager = blueTooth ? ConnectionManager.CreateBlueTooth() : ConnectionManager.CreateSerial();
            Assert.True((await manager.Connect(Start(device), None)).IsSuccess);
            return manager;
        }

        /// <summary>
        /// Formats values as id:value pairs split by ';'; for example, ids 101 and 102 holding "1"
        /// and "internet" give "101:1;102:internet".
        /// </summary>
        private static string Text(IEnumerable<ResponseValue> values) => string.Join(";", values.Select(x => $"{x.Id}:{x.Value}"));

        [Fact]
        public async Task ConnectsAndDisconnects()
        {
            var manager = await Connected(new DeviceStandIn());
            Assert.True(manager.Link.Connected);

            Assert.True((await manager.Disconnect(_device.PortPath, None)).IsSuccess);
            Assert.False(manager.Link.LinkCreated);
            // A port that cannot be opened must fail and must leave no port behind.
            var noPort = await manager.Connect("/nonexistent/port", None);
            Assert.True(noPort.IsFailure);
            Assert.False(manager.Link.LinkCreated);
        }

        [Fact]
        public async Task GetsDeviceInfo()
        {
            var manager = await Connected(new DeviceStandIn { Features = { "GNSS", "CAN" } });

            var info = await manager.GetDeviceInfo(None);

            Assert.True(info.Value.FwHwFeatures.HasFeature("CAN"));
            Assert.False(info.Value.FwHwFeatures.HasFeature(DeviceParameterGroups.HwBluetoothLine));
        }

        [Fact]
        public async Task GetsDeviceInfoFromPortWithTheBluetoothFirmwareUnlessTheLinkIsHeld()
        {
            var manager = ConnectionManager.CreateSerial();
            var port = Start(new DeviceStandIn { Features = { DeviceParameterGroups.HwBluetoothLine }, BlueNrgVersion = "2.1.0" });

            // GetDeviceInfoFromPort opens a link of its own and is expected to close it again.
            // Because the Bluetooth-line feature is listed, the info also carries the BlueNRG
            // version.
            var info = await manager.GetDeviceInfoFromPort(port, None);
            Assert.Equal("2.1.0", info.Value.BlueFirmwareVersion);
            Assert.False(manager.Link.LinkCreated);

            await manager.Connect(port, None);
            // Once Connect holds the port, the same call must fail with an error that mentions
            // "busy".
            var busy = await manager.GetDeviceInfoFromPort(port, None);
            Assert.Contains("busy", busy.Error);
        }

        [Fact]
        public async Task GetsUartBootModeStatus()
        {
            var manager = await Connected(new DeviceStandIn { UartBootStatus = 1 });

            Assert.Equal(UartBootModeStatusType.Enabled, (await manager.GetUartBootModeStatus(None)).Value);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task ReadsConfiguration(bool blueTooth)
        {
            var manager = await Connected(new DeviceStandIn { Configuration = { [101] = "1", [102] = "internet" } }, blueTooth);

            Assert.Equal("101:1;102:internet", Text((await manager.ReadConfiguration(None)).Value));
        }

        [Fact]
        public async Task StoresConfigurationInRunsOfFiftyUnlessLocked()
        {
            var manager = await Connected(new DeviceStandIn { Configuration = { [1] = "old" } });
            var entries = Enumerable.Range(1, 120).ToDictionary(x => x, x => (object)(x * 2));

            Assert.True((await manager.StoreConfiguration(entries, new DefaultDeviceFeatures(), None)).IsSuccess);
            var stored = (await manager.ReadConfiguration(None)).Value;
            Assert.Equal(Text(entries.Select(x => new ResponseValue(x.Key, x.Value))), Text(stored));

            // Setting the keyword unlocks the device for this session only. After the reboot the
            // device is locked, so no entries are taken and the manager reports the count
            // mismatch.
            await manager.SetKeyword("secret", "secret", None);
            await manager.Reboot(None);
            var locked = await manager.StoreConfiguration(new Dictionary<int, object> { [1] = "new" }, new DefaultDeviceFeatures(), None);
            Assert.Equal("SETPARAM_RESULT does not match.", locked.Error);
            // The first stored entry is still 1:2, which shows the locked store changed nothing.
            Assert.Equal("1:2", Text((await manager.ReadConfiguration(None)).Value.Take(1)));
            Assert.True(ConnectionManager.GetSetConfigurationResponse(new Response(Encoding.ASCII.GetBytes("<ERROR>\r"))).IsFailure);
        }

        [Fact]
        public async Task SimPinOperationCountsWrongPins()
        {
            var manager = await Connected(new DeviceStandIn { SimPin = "1234" });

            // Change with the right PIN switches the PIN to 4321 and keeps 3 attempts; entering
            // the old PIN afterwards is wrong and leaves 2.
            var changed = await manager.SimPinOperation(null, SimPinOperationCode.Change, "1234", "4321", None);
            var wrong = await manager.SimPinOperation(null, SimPinOperationCode.Enter, "1234", null, None);

            Assert.Equal(new SimOperationInfo(true, 3), changed.Value);
            Assert.Equal(new SimOperationInfo(false, 2), wrong.Value);
        }

        [Fact]
        public async Task KeywordLocksTheDeviceFromRebootUntilEntered()
        {
            var manager = await Connected(new DeviceStandIn());

            // A repeat that differs sets nothing, and with no keyword set the device counts as
            // unlocked.
            Assert.Equal(new KeywordInfo(false, true), (await manager.SetKeyword("secret", "other", None)).Value);
            Assert.Equal(new KeywordInfo(true, true), (await manager.SetKeyword("secret", "secret", None)).Value);
            // The reboot drops the unlock, so the status shows the keyword set but locked until
            // the right keyword is entered.
            await manager.Reboot(None);
            Assert.Equal(new KeywordInfo(true, false), (await manager.GetKeywordStatus(None)).Value);
            Assert.Equal(new KeywordInfo(true, false), (await manager.EnterKeyword("wrong", None)).Value);
            Assert.Equal(new KeywordInfo(true, true), (await manager.EnterKeyword("secret", None)).Value);
            Assert.Equal(new KeywordInfo(false, true), (await manager.RemoveKeyword(None)).Value);
        }

        [Fact]
        public async Task GetsKeywordStatusOverItsOwnLink()
        {
            var manager = ConnectionManager.CreateSerial();

            // The overload that takes a port opens its own link and must leave none behind.
            var status = await manager.GetKeywordStatus(Start(new DeviceStandIn()), true, None);

            Assert.Equal(new KeywordInfo(false, true), status.Value);
            Assert.False(manager.Link.LinkCreated);
        }

        [Fact]
        public async Task GetsLogInIdsOnceTheProtocolAllowsThem()
        {
            var manager = await Connected(new DeviceStandIn { LoginIds = { 5, ulong.MaxValue } });

            // Login ids need both a protocol version (2.1 here) and the LogInList feature, and
            // each call made before both are set must fail. ulong.MaxValue checks that all eight
            // bytes come back.
            var noVersion = await manager.GetLogInIds(None);
            manager.UpdateProtocolVersion(new Version(2, 1));
            var noFeature = await manager.GetLogInIds(None);
            manager.UpdateStatusProtocolFeatures(StatusProtocolFeatures.LogInList);
            var ids = await manager.GetLogInIds(None);

            Assert.True(noVersion.IsFailure);
            Assert.True(noFeature.IsFailure);
            Assert.Equal(new[] { 5UL, ulong.MaxValue }, ids.Value);
        }

        [Fact]
        public async Task ExitsTransparentModeOnlyWhenIn()
        {
            var manager = await Connected(new DeviceStandIn { TransparentMode = true });

            Assert.True((await manager.ExitBlueNrgTranspMode(None)).IsSuccess);
            // The first call ends transparent mode, so the second call gets no confirmation and
            // fails with this message.
            Assert.Equal("Failed to exit transparent mode", (await manager.ExitBlueNrgTranspMode(None)).Error);
        }

        [Fact]
        public async Task LockHoldsOtherCallsUntilDisposed()
        {
            var manager = await Connected(new DeviceStandIn());
            // While the guard is held, GetKeywordStatus must wait, and 300 ms later it has still
            // not finished.
            var guard = await manager.LockAsync(None);

            var status = manager.GetKeywordStatus(None);
            await Task.Delay(300);
            Assert.False(status.IsCompleted);
            guard.Dispose();
            // A second Dispose must not throw. Once the lock is released, the waiting call
            // completes and the lock can be taken again.
            guard.Dispose();

            Assert.True((await status).IsSuccess);
            using (await manager.LockAsync(None)) { }
        }

        [Fact]
        public void ExportsNameTheirOutputAndLog()
        {
            // Each path joins the two names with '_' and adds a suffix under the output directory.
            // CertificateFilesExport's LogPath is only the name, with no directory.
            var dump = new DumpExport("T1", "42", "/out");
            Assert.Equal("/out/T1_42_Dump", dump.OutputDirectory);
            Assert.Equal("/out/T1_42_Dump/T1_42_Dump.log", dump.LogPath);
            Assert.Equal("/out/T1_42_Log/T1_42_Log.log", new LogExport("T1", "42", "/out").LogPath);
            Assert.Equal("/out/T1_42_Accelerometer.log", new AccelerometerExport("T1", "42", "/out").LogPath);
            Assert.Equal("T1_42_Certificate_Files", new CertificateFilesExport("T1", "42", "/out").LogPath);
        }
    }
}
