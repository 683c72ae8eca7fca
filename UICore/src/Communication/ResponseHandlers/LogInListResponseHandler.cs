/*
 * Turns the login-list advanced response into a list of ids. The count comes from
 * ToAdditionalResponsesCount, Ensure rejects data too short to hold that many ids, and each id is
 * then read as a big-endian 8-byte value following the 2-byte count.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using Configurator.Shared.Functional;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Helpers.Enums.AdvancedCommand;

namespace UI.Core.Communication.ResponseHandlers
{
    public interface ILogInListResponseHandler
    {
        Result<ICollection<ulong>> HandleResponse(AdvancedResponse response);
    }

    /// <summary>
    /// Reads the login list reply: a 2-byte count, then that many 8-byte ids.
    /// </summary>
    public sealed class LogInListResponseHandler : ILogInListResponseHandler
    {
        public Result<ICollection<ulong>> HandleResponse(AdvancedResponse response)
        {
            // With a count of 2, the data needs at least 18 bytes and the ids start at offsets 2
            // and 10.
            return response
                .ToAdditionalResponsesCount(ResponseId.CountOfLoginsInListResponse)
                .Ensure(count => response.Data.Length >= 2 + count * 8, "Login list response is cut short")
                .OnSuccess(count => (ICollection<ulong>)Enumerable.Range(0, count)
                    .Select(i => BinaryPrimitives.ReadUInt64BigEndian(response.Data.AsSpan(2 + i * 8)))
                    .ToList());
        }
    }
}
