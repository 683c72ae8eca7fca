/*
 * Speaks the device protocol over Link: commands are written, and replies are read back within
 * Timeout through ResultTimeoutExtension. Advanced requests write a command, read a header reply
 * that must carry an expected response id, and may then read further packets. Reboot and
 * ExitBlueNrgTranspMode hold _semaphore for their whole exchange, while GetLogInIds and
 * GetAdditionalResponses do not take it themselves. The static helpers turn a Response into a
 * Maybe or Result through the parser for each reply type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using SerialPortWrapper;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.ResponseHandlers;
using UI.Core.Communication.Responses;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Conventions;
using UI.Core.Helpers;
using Configurator.Shared.Functional;

namespace UI.Core.Communication.ConnectionManagers
{
    public sealed partial class ConnectionManager : IConnectionManager
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Writes the command and reads a first reply that must carry expectedResponseId; its
        /// content gives the number of packets still to read. Then it reads that many more replies.
        /// A failure up to the count returns at once, but a failed follow-up read is skipped, so
        /// the list can be shorter than count: a count of 4 with one timed-out read gives 3
        /// responses. A count of 0 gives an empty list.
        /// </summary>
        private async Task<Result<List<AdvancedResponse>>> GetAdditionalResponses(AdvancedCommand command, UI.Core.Helpers.Enums.AdvancedCommand.ResponseId expectedResponseId, CancellationToken cancellationToken)
        {
            var responseCountResult = await Link
                .WriteAsync(command, cancellationToken)
                .OnSuccess(() => AdvancedReadInternal(command, expectedResponseId, cancellationToken))
                .OnSuccess(x => x.ToAdditionalResponsesCount(expectedResponseId))
                .ConfigureAwait(false);
            if (responseCountResult.IsFailure)
            {
                return Result.Fail<List<AdvancedResponse>>(responseCountResult.Error);
            }

            var count = responseCountResult.Value;
            var responses = new List<AdvancedResponse>(count);
            Log.Debug($"Expected packets: {count}");
            for (var i = 0; i < count; i++)
            {
                // Follow-up packets are matched only on protocol and command ids; their response
                // id is not checked.
                var additionalResponse = await AdvancedReadInternal(command, cancellationToken).ConfigureAwait(false);
                if (additionalResponse.IsSuccess)
                {
                    responses.Add(additionalResponse.Value);
                }
            }

            return Result.Ok(responses);
        }

        /// <summary>
        /// Reads one framed reply to the command, failing unless it carries the expected response
        /// id.
        /// </summary>
        private Task<Result<AdvancedResponse>> AdvancedReadInternal(AdvancedCommand command, UI.Core.Helpers.Enums.AdvancedCommand.ResponseId expectedResponseId, CancellationToken cancellationToken)
        {
            // A reply with any other id becomes a failure carrying the expected id in its message,
            // even though the read itself succeeded.
            return AdvancedReadInternal(command, cancellationToken)
                .Ensure(x => x.ResponseId == expectedResponseId, $"Expected response {expectedResponseId}");
        }

        /// <summary>
        /// Reads one framed reply whose header echoes the protocol and command ids of the command.
        /// </summary>
        private Task<Result<AdvancedResponse>> AdvancedReadInternal(AdvancedCommand command, CancellationToken cancellationToken)
        {
            // The read waits for a reply framed with the command's protocol and command ids and is
            // bounded by Timeout. The generic message is used when that yields nothing. On
            // success, the raw bytes are wrapped as an AdvancedResponse.
            return ResultTimeoutExtension
                .ExecuteWithTimeout(token => Link.ReadAsync(command.ProtocolId, command.CommandId, token), Timeout, "Advanced command timeout", cancellationToken)
                .ToResult("Failed to read advanced response")
                .OnSuccess(response => Result.Ok(new AdvancedResponse(response.Bytes)));
        }

        public void UpdateProtocolVersion(Version protocolVersion)
        {
            // Passes the version on to the command factory, which builds commands such as the
            // login-list request below.
            _commandFactory.UpdateProtocolVersion(protocolVersion);
        }

        public void UpdateStatusProtocolFeatures(StatusProtocolFeatures statusProtocolFeatures)
        {
            _commandFactory.UpdateStatusProtocolFeatures(statusProtocolFeatures);
        }

        public async Task<Result> Reboot(CancellationToken cancellationToken)
        {
            // The wait comes before the try block, so a wait cancelled before the semaphore is
            // acquired never reaches the Release in finally.
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Only writes; no reply is read for a reboot.
                return await Link.WriteAsync(RebootCommand.Default, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<Result<ICollection<ulong>>> GetLogInIds(CancellationToken cancellationToken)
        {
            // The factory returns no value when it cannot build the request with these arguments.
            var commandResult = _commandFactory.CreateCommand(UI.Core.Helpers.Enums.AdvancedCommand.CommandId.RequestLoginListIds, 0, null);
            if (commandResult.HasNoValue)
            {
                return Result.Fail<ICollection<ulong>>("Error creating RequestLoginListIds command.");
            }

            var command = commandResult.Value;
            // Unlike Reboot, this exchange does not take _semaphore.
            var writeResult = await Link.WriteAsync(command, cancellationToken);
            if (writeResult.IsFailure)
            {
                return Result.Fail<ICollection<ulong>>(writeResult.Error);
            }

            // The reply must be CountOfLoginsInListResponse. Any read failure or wrong id is
            // reported with the same message as a failed command creation, so the original error
            // text is dropped.
            var responseResult = await AdvancedReadInternal(command, UI.Core.Helpers.Enums.AdvancedCommand.ResponseId.CountOfLoginsInListResponse, cancellationToken);
            if (responseResult.IsFailure)
            {
                return Result.Fail<ICollection<ulong>>("Error creating RequestLoginListIds command.");
            }

            // The handler turns the reply's content into the collection of ids.
            return LogInListResponseHandler.HandleResponse(responseResult.Value);
        }
        
        internal static Maybe<DeviceInfo> ParseInfoResponse(Response response)
        {
            // A response that fails ToResult, or fails the parser, leaves the returned Maybe
            // without a value.
            return response
                .ToResult()
                .OnSuccess(InfoResponse.GetResponseValues);
        }

        internal static Maybe<string> ParseBluenrgInfo(Response response)
        {
            return response
                .ToResult()
                .OnSuccess(InfoResponse.GetBlueNrgInfo);
        }
        
        private static Maybe<BluetoothControlInfo> GetBluetoothControlInfo(Response response)
        {
            return response
                .ToResult()
                .OnSuccess(BluetoothControlResponse.GetResponseValues);
        }

        internal static Maybe<List<ResponseValue>> GetResponseValues(Response response)
        {
            // The null check runs before the parser, so a null value becomes a "Corrupted
            // response" failure instead of reaching ReadConfigurationResponse.
            return response
                .ToResult()
                .Ensure(x => x != null, "Corrupted response")
                .OnSuccess(ReadConfigurationResponse.GetResponseValues);
        }
        
        /// <summary>
        /// Takes the first value returned by the set-parameters reply and parses its text as an
        /// int in the current culture. A missing value or non-numeric text gives a failure.
        /// </summary>
        internal static Result<int> GetSetConfigurationResponse(Response response)
        {
            // An empty value list makes FirstOrDefault give null, and TryParse on null fails, so
            // it becomes "No response". Both TryParse and Parse use the current culture. "42"
            // gives 42, while "4.2" fails.
            return response
                .ToResult()
                .OnSuccess(SetParametersResponse.GetResponseValues)
                .OnSuccess(responseValues => responseValues.FirstOrDefault()?.Value)
                .Ensure(value => int.TryParse(value?.ToString(), out _), "No response")
                .OnSuccess(value => int.Parse(value.ToString()));
        }

        private static Maybe<KeywordInfo> GetKeywordInfo(Response response)
        {
            return response
                .ToResult()
                .OnSuccess(KeywordResponse.GetResponseValues);
        }

        internal static Maybe<SimOperationInfo> GetSimOperationInfo(Response response)
        {
            return response
                .ToResult()
                .OnSuccess(SimOperationResponse.GetResponseValues);
        }

        /// <summary>
        /// Unlike GetSetConfigurationResponse, this parses in the invariant culture and tells a
        /// failed conversion ("Conversion failed") apart from an empty or unparsable value ("No
        /// response").
        /// </summary>
        private static Result<int> GetStoreConfigurationValue(Response response)
        {
            var responseValues = StoreConfigurationResponse.GetResponseValues(response);
            if (responseValues.HasNoValue)
            {
                return Result.Fail<int>("Conversion failed");
            }

            var value = responseValues.Value;
            if ((value == null) || (value.Count == 0))
            {
                return Result.Fail<int>("No response");
            }

            var stringValue = value[0].Value?.ToString();
            // NumberStyles.Integer allows a leading sign and surrounding whitespace, so " -7 "
            // gives -7, while "7.0" fails.
            if ((stringValue == null) || !int.TryParse(stringValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out var valueInt))
            {
                return Result.Fail<int>("No response");
            }
                
            return Result.Ok(valueInt);
        }

        public async Task<Result> ExitBlueNrgTranspMode(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                Result<Response> response = default;
                // Up to three attempts are made. Each one writes the exit command and reads a
                // reply within Timeout; the first reply whose text contains the expected response
                // ends the loop with success.
                for (var i = 0; i < 3; i++)
                {
                    // A failed write skips the read, so that attempt's result holds the write
                    // error.
                    response = await Link
                        .WriteAsync(ExitTranspModeCommand.Default, cancellationToken)
                        .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] { 13 }), Timeout, "Exit transparent mode timeout", cancellationToken)
                            .ToResult("Failed to exit transparent mode"))
                        .ConfigureAwait(false);
                    // Contains is used instead of an exact comparison, so the expected text may
                    // appear with other text around it.
                    if (response.IsSuccess && response.Value.Text.Contains(ExitTranspModeCommand.Response))
                    {
                        return Result.Ok();
                    }
                }

                // After three failed attempts the error of the last attempt is returned. If that
                // attempt read a reply that lacked the expected text, it has no error of its own.
                return Result.Fail(response.IsSuccess ? "Failed to exit transparent mode" : response.Error);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        internal static Result<List<ResponseValue>> TestTelemetryInternal(AdvancedResponse response)
        {
            // Always succeeds; whatever BleDiscoverResponse.GetValues returns is wrapped
            // unchecked.
            return Result.Ok(BleDiscoverResponse.GetValues(response));
        }
    }
}
