/*
 * Serializes request/response exchanges with a device over one ILink, serial port or Bluetooth.
 * Each exchange writes a command and then reads one reply under a time limit, chained through
 * Result helpers so the first failure carries its message to the caller. Every public operation
 * except LockAsync waits on one shared AsyncSemaphore and releases it in a finally block, so only
 * one exchange uses the link at a time. Private Internal helpers take no lock and are only called
 * from methods that already hold it. Response parsers such as ParseInfoResponse and GetKeywordInfo
 * live in other parts of this partial class.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Shared.Functional;
using SerialPortWrapper;
using Teltonika.Firmware;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Commands.KeywordCommands;
using UI.Core.Communication.Commands.StoreConfiguration;
using UI.Core.Communication.DeviceExceptionalFeatures;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.ResponseHandlers;
using UI.Core.Conventions;
using UI.Core.Helpers;

namespace UI.Core.Communication.ConnectionManagers
{
    public sealed partial class ConnectionManager : IConnectionManager
    {
        /// <summary>
        /// Per-read time limits in milliseconds; the Bluetooth configuration limit replaces Timeout
        /// only in ReadConfiguration.
        /// </summary>
        private const int SerialPortReadRecordsTimeout = 30_000;
        private const int BlueToothReadRecordsTimeout = 60_000;
        private const int BlueToothGetConfigurationTimeout = 90_000;

        /// <summary>
        /// Both factories pass SerialPortReadRecordsTimeout as the instance Timeout; they differ
        /// only in the link they create.
        /// </summary>
        public static ConnectionManager CreateSerial() => new ConnectionManager(SerialPortWrapper.Link.SerialPort(), SerialPortReadRecordsTimeout);
        public static ConnectionManager CreateBlueTooth() => new ConnectionManager(SerialPortWrapper.Link.BlueTooth(), SerialPortReadRecordsTimeout);

        /// <summary>
        /// Filled from ResourceLocator at construction, but public and settable, so it can be
        /// swapped afterwards.
        /// </summary>
        public ILogInListResponseHandler LogInListResponseHandler { get; set; }

        private readonly CommandFactory _commandFactory = new CommandFactory();
        /// <summary>
        /// Shared gate for every exchange; a method that returns without releasing it blocks all
        /// the other public operations.
        /// </summary>
        private readonly AsyncSemaphore _semaphore = new AsyncSemaphore();

        private ConnectionManager(ILink link, int timeout)
        {
            LogInListResponseHandler = ResourceLocator.GetInstance<ILogInListResponseHandler>();
            Link = link;
            Timeout = timeout;
        }

        public ILink Link { get; }
        /// <summary>
        /// Default limit in milliseconds for each reply read in this class, unless a method picks a
        /// longer one.
        /// </summary>
        public int Timeout { get; }

        /// <summary>
        /// Handshake on an already opened link: writes the connect command, reads a reply with the
        /// "&lt;CFG_CONNECT&gt;\r" pattern within Timeout, and fails unless the reply text contains
        /// that same marker. A write error, a timeout or a wrong reply each return a failed Result.
        /// </summary>
        private async Task<Result> InternalConnect(CancellationToken cancellationToken)
        {
            return await Link
                .WriteAsync(ConnectCommand.Default, cancellationToken).OnSuccess(
                    () => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, Encoding.ASCII.GetBytes("<CFG_CONNECT>\r")), Timeout, "Connect command timeout", cancellationToken).ToResult("Failed to get connect response"))
                .Ensure(x => x.Text.Contains("<CFG_CONNECT>\r"), "While connecting to device, response to 'cfg_connect' was unexpected").ConfigureAwait(false);
        }

        /// <summary>
        /// Locked wrapper for GetDeviceInfoInternal; it expects the link to be open and connected
        /// already.
        /// </summary>
        public async Task<Result<DeviceInfo>> GetDeviceInfo(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                return await GetDeviceInfoInternal(cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Takes no lock; callers hold the semaphore. Sends the info command, reads with no byte
        /// pattern, and fails with "Failed to get info" when ParseInfoResponse yields nothing.
        /// </summary>
        private Task<Result<DeviceInfo>> GetDeviceInfoInternal(CancellationToken cancellationToken)
        {
            return Link
                .WriteAsync(InfoCommand.Default, cancellationToken).OnSuccess(
                    () => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, null), Timeout, "Info command timed out", cancellationToken).ToResult("Not connected"))
                .OnSuccess(infoResponse => ParseInfoResponse(infoResponse).ToResult("Failed to get info"));
        }

        public async Task<Result<DeviceInfo>> GetDeviceInfoFromPort(string target, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                return await GetDeviceInfoFromPortInternal(target, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Reads a reply with a fixed layout: ResponseBase followed by a value ValueLength
        /// characters long, which is parsed into UartBootModeStatusType. Each failure is logged
        /// before it is returned.
        /// </summary>
        public async Task<Result<UartBootModeStatusType>> GetUartBootModeStatus(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                var command = UartBootModeStatusCommand.Default;
                var result = await Link
                    .WriteAsync(command, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new byte[] { 13 }), Timeout, "Timeout", cancellationToken).ToResult("Failed to get uart boot mode status"));

                if (result.IsFailure)
                {
                    Log.Error(result.Error);
                    return Result.Fail<UartBootModeStatusType>(result.Error);
                }

                // The length check comes before Substring, which would throw if the text were
                // shorter. For example, with a 10-character ResponseBase and ValueLength 1, the
                // text needs at least 11 characters and the value is the substring at (10, 1).
                if (result.Value.Text.Length < command.ResponseBase.Length + command.ValueLength)
                {
                    Log.Error("Invalid uart boot mode status response received " + result.Value.Text);
                    return Result.Fail<UartBootModeStatusType>("Invalid uart boot mode status response received " + result.Value.Text);
                }

                if (!Enum.TryParse(result.Value.Text.Substring(command.ResponseBase.Length, command.ValueLength), out UartBootModeStatusType status))
                {
                    Log.Error("Invalid uart boot mode status response received " + result.Value.Text);
                    return Result.Fail<UartBootModeStatusType>("Invalid uart boot mode status response received " + result.Value.Text);
                }

                return Result.Ok(status);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Opens the link, queries the device and closes it again, all in one call, so it refuses
        /// to run if a link is already created.
        /// </summary>
        private async Task<Result<DeviceInfo>> GetDeviceInfoFromPortInternal(string target, CancellationToken cancellationToken)
        {
            if (Link.LinkCreated)
                return Result.Fail<DeviceInfo>($"Tried to get info from {target}, but link is already busy");

            Log.Debug($"Connecting to {target}");

            var deviceInfo = await Link
                .OpenAsync(target, cancellationToken).OnSuccess(() => InternalConnect(cancellationToken))
                .OnSuccess(() => GetDeviceInfoInternal(cancellationToken)).ConfigureAwait(false);

            // Follow-up steps run only after a successful info query. The result of the enable-log
            // write is not checked, so its failure does not affect the returned info.
            if (deviceInfo.IsSuccess)
            {
                await Link.WriteAsync(EnableLogCommand.Default, cancellationToken).ConfigureAwait(false);

                // Asset info is queried only for devices whose FwHwFeatures include
                // HwBluetoothLine. If that query fails, BlueFirmwareVersion stays unset and the
                // device info still counts as a success.
                if (deviceInfo.Value.FwHwFeatures.HasFeature(DeviceParameterGroups.HwBluetoothLine))
                {
                    var assetInfo = await Link
                        .WriteAsync(AssetInfoCommand.Default, cancellationToken).OnSuccess(
                            () => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, null), Timeout, "Asset info command timed out", cancellationToken).ToResult("Not connected"))
                        .OnSuccess(infoResponse => ParseBluenrgInfo(infoResponse).ToResult("Failed to get asset info"));

                    if (assetInfo.IsSuccess)
                        deviceInfo.Value.BlueFirmwareVersion = assetInfo.Value;
                }
            }

            // Runs on every path after the open attempt, including when open, connect or info
            // failed.
            Link.Close();

            Log.Debug($"Finished with {target}");
            return deviceInfo;
        }

        /// <summary>
        /// Waits for the semaphore and then hands it, together with Link, to a LinkGuard without
        /// releasing it here; every other locked method in this class waits until it is released.
        /// </summary>
        public async Task<LinkGuard> LockAsync(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            return new LinkGuard(_semaphore, Link);
        }

        /// <summary>
        /// Opens the link to target and runs the handshake while holding the lock.
        /// </summary>
        public async Task<Result> Connect(string target, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                var openResult = await Link.OpenAsync(target, cancellationToken).ConfigureAwait(false);
                if (openResult.IsFailure)
                {
                    // The link is closed only when opening fails. When the handshake fails, the
                    // error is logged and returned and the link is not closed here.
                    Link.Close();

                    Log.Error(openResult.Error);
                    return openResult;
                }

                var connectResult = await InternalConnect(cancellationToken).ConfigureAwait(false);
                if (!connectResult.IsSuccess)
                {
                    Log.Error(connectResult.Error);
                    return connectResult;
                }

                return Result.Ok();
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<Result> Disconnect(string target, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                // OnBoth closes the link whether or not the disconnect write succeeded, and the
                // write's Result is returned. The target argument is not used.
                return await Link
                    .WriteAsync(DisconnectCommand.Default, cancellationToken).OnBoth(_ => Link.Close()).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Makes up to 10 attempts, each writing the read command, reading with a fixed byte
        /// pattern and parsing the values. The first success is returned; after each failure it
        /// waits one second. When all attempts fail, the last error is returned.
        /// </summary>
        public async Task<Result<List<ResponseValue>>> ReadConfiguration(CancellationToken cancellationToken)
        {
            int timeoutOverride = Timeout;

            // Bluetooth gets a 90 000 ms read limit here. Ten failed attempts can therefore take
            // about 10 × (90 s + 1 s), roughly 910 s, before the last error comes back.
            if (Link.LinkType == LinkType.BlueTooth)
            {
                timeoutOverride = BlueToothGetConfigurationTimeout;
            }

            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                string errorMessage = string.Empty;

                for (int attempt = 0; attempt < 10; attempt++)
                {
                    var result = await Link
                        .WriteAsync(ReadConfigurationCommand.Default, cancellationToken).OnSuccess(
                            () => ResultTimeoutExtension
                            .ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new byte[] { 23, 28, 20, 0, 13 }), timeoutOverride, "Read configuration timeout", cancellationToken).ToResult("Failed to read configuration"))
                        .OnSuccess(response => GetResponseValues(response).ToResult("Error while parsing parameters")).ConfigureAwait(false);

                    if (result.IsSuccess)
                        return result;

                    errorMessage = result.Error;
                    // The delay also follows the last failed attempt. Because it takes the token,
                    // cancelling during the wait throws instead of returning a failed Result.
                    await Task.Delay(1000, cancellationToken).ConfigureAwait(false);
                }

                return Result.Fail<List<ResponseValue>>(errorMessage);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Writes the parameters in batches and then asks the device to save them; the save command
        /// is sent only if every batch succeeded.
        /// </summary>
        public async Task<Result> StoreConfiguration(Dictionary<int, object> propertyEntries, IDeviceFeatures deviceFeatures, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                // SetParametersCommand.Create turns the key/value entries into one or more
                // commands, each reporting its own ParameterCount.
                var commands = SetParametersCommand.Create(propertyEntries.Select(x => new SetParameter(x.Key, x.Value)));
                foreach (var command in commands)
                {
                    // For each batch, the reply is parsed into a count of accepted parameters,
                    // logged, and required to equal the batch's ParameterCount. For example, a
                    // batch of 5 acknowledged as 4 fails with "SETPARAM_RESULT does not match.".
                    var result = await Link
                        .WriteAsync(command, cancellationToken).OnSuccess(
                            () => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new byte[] { 13 }), Timeout, "Set parameters timeout", cancellationToken).ToResult("Failed to read set parameters"))
                       .OnSuccess(GetSetConfigurationResponse)
                       .OnSuccess(paramCount => Log.Debug($"StoreConfiguration ParamCount expected: {command.ParameterCount}, actual: {paramCount}"))
                       .Ensure(paramCount => paramCount == command.ParameterCount, "SETPARAM_RESULT does not match.").ConfigureAwait(false);

                    // The first failing batch ends the method: later batches are not sent and
                    // nothing is saved.
                    if (result.IsFailure)
                    {
                        return result;
                    }
                }

                // Saving can take longer than a normal reply, so the limit comes from the device's
                // per-link-type table; if that table has no entry for the current LinkType,
                // Timeout is used.
                int storeConfigurationTimeout = deviceFeatures.StoreConfigurationTimeouts().TryGetValue(Link.LinkType, out int timeout)
                    ? timeout
                    : Timeout;

                // The save succeeds only when the value parsed from the reply equals 1.
                return await Link
                    .WriteAsync(new StoreConfigurationCommand(), cancellationToken).OnSuccess(() =>
                         ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new byte[] { 13 }), storeConfigurationTimeout, "Store configuration timeout", cancellationToken).ToResult("Failed to store configuration"))
                    .OnSuccess(response => GetStoreConfigurationValue(response))
                    .Ensure(value => value == 1, "Save command failed").ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Sends the SIM PIN command built from the operation code and PINs, then turns the single
        /// reply into SimOperationInfo.
        /// </summary>
        public async Task<Result<SimOperationInfo>> SimPinOperation(string port, SimPinOperationCode operationCode, string currentPin, string newPin, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                var simPinOperation = new SimPinOperationCommand(operationCode, currentPin, newPin);
                return await Link
                    .WriteAsync(simPinOperation, cancellationToken).OnSuccess(
                        () => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new byte[] { 13 }), Timeout, "Timeout", cancellationToken).ToResult("Failed to get sim pin operation response"))
                    .OnSuccess(simInfo => GetSimOperationInfo(simInfo))
                    .ToResult("Failed to get response").ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Keyword operations share one pattern: write the command, read one reply, and parse it
        /// with GetKeywordInfo.
        /// </summary>
        public async Task<Result<KeywordInfo>> SetKeyword(string keyword, string keywordRepeat, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                var command = new SetKeywordCommand(keyword, keywordRepeat);
                return await Link.WriteAsync(command, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension
                        .ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new byte[] { 13 }), Timeout, "Timeout", cancellationToken)
                        .ToResult("Failed to set keyword"))
                    .OnSuccess(response => GetKeywordInfo(response))
                    .ToResult("Failed to get response").ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<Result<KeywordInfo>> EnterKeyword(string keyword, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                var command = new EnterKeywordCommand(keyword);
                return await Link.WriteAsync(command, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension
                        .ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new byte[] { 13 }), Timeout, "Timeout", cancellationToken)
                        .ToResult("Failed enter keyword"))
                    .OnSuccess(response => GetKeywordInfo(response))
                    .ToResult("Failed to get response").ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<Result<KeywordInfo>> GetKeywordStatus(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                return await GetKeywordStatusInternal(cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// With disableLog set, the method opens its own link to target, turns device logging off
        /// around the status query, then turns logging back on and closes the link. Without it,
        /// target is not used and the query runs on the link that is already open.
        /// </summary>
        public async Task<Result<KeywordInfo>> GetKeywordStatus(string target, bool disableLog, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                if (disableLog)
                {
                    // Open, disable-log write and acknowledgement read are chained, so a failure
                    // at any step skips the steps after it.
                    var openResult = await Link
                        .OpenAsync(target, cancellationToken).OnSuccess(
                            () => Link.WriteAsync(DisableLogCommand.Default, cancellationToken)).OnSuccess(
                            () => ResultTimeoutExtension.ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, null), Timeout, "Log disable timeout", cancellationToken).ToResult("Not connected")).ConfigureAwait(false);

                    // A failure here closes the link and returns before the status query.
                    if (openResult.IsFailure)
                    {
                        Link.Close();
                        return Result.Fail<KeywordInfo>("Failed to disable log");
                    }
                }

                var keywordInfo = await GetKeywordStatusInternal(cancellationToken).ConfigureAwait(false);
                if (disableLog)
                {
                    // The link is closed only if the enable-log write succeeds, and the status
                    // result is returned either way.
                    await Link.WriteAsync(EnableLogCommand.Default, cancellationToken).OnSuccess(() => Link.Close()).ConfigureAwait(false);
                }

                return keywordInfo;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Takes no lock; both GetKeywordStatus overloads call it while holding the semaphore.
        /// </summary>
        private Task<Result<KeywordInfo>> GetKeywordStatusInternal(CancellationToken cancellationToken)
        {
            return Link.WriteAsync(GetKeywordStatusCommand.Default, cancellationToken)
                .OnSuccess(() => ResultTimeoutExtension
                    .ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new byte[] { 13 }), Timeout, "Timeout", cancellationToken)
                    .ToResult("Failed to get keyword status"))
                .OnSuccess(response => GetKeywordInfo(response))
                .ToResult("Failed to get response");
        }

        /// <summary>
        /// Uses the same write, read and parse pattern as the other keyword calls; its read failure
        /// message, "Failed to get keyword status", is the same as the status query's.
        /// </summary>
        public async Task<Result<KeywordInfo>> RemoveKeyword(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                return await Link.WriteAsync(RemoveKeywordCommand.Default, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension
                        .ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, new byte[] { 13 }), Timeout, "Timeout", cancellationToken)
                        .ToResult("Failed to get keyword status"))
                    .OnSuccess(response => GetKeywordInfo(response))
                    .ToResult("Failed to get response").ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
