using System.Linq;
using Configurator.Shared.Functional;
using SerialPortWrapper;
using UI.Core.Helpers.Enums.AdvancedCommand;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    /// <summary>
    /// A framed reply: the response id from header bytes 8 and 9, and the data whose length
    /// header bytes 10 and 11 give.
    /// </summary>
    public sealed class AdvancedResponse
    {
        public AdvancedResponse(byte[] bytes)
        {
            ResponseId = (ResponseId)EndianBitConverter.ToUInt16(bytes, 8);
            Data = bytes.Skip(12).Take(EndianBitConverter.ToUInt16(bytes, 10)).ToArray();
        }

        public ResponseId ResponseId { get; }

        public byte[] Data { get; }

        /// <summary>
        /// The count in the first two data bytes of a reply with the expected id.
        /// </summary>
        public Result<int> ToAdditionalResponsesCount(ResponseId expectedResponseId)
        {
            if (ResponseId != expectedResponseId || Data.Length < 2)
                return Result.Fail<int>($"Expected {expectedResponseId} with a count, got response {(int)ResponseId}");

            return Result.Ok((int)EndianBitConverter.ToUInt16(Data, 0));
        }
    }
}
