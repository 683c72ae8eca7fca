using System.Collections.Generic;
using System.Linq;
using SerialPortWrapper;
using UI.Core.Conventions;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    public static class BleDiscoverResponse
    {
        /// <summary>
        /// The data is a run of records: a 2-byte id, a 1-byte length, then that many value bytes.
        /// </summary>
        public static List<ResponseValue> GetValues(AdvancedResponse response)
        {
            var data = response.Data;
            var values = new List<ResponseValue>();
            for (var i = 0; i + 3 <= data.Length; i += 3 + data[i + 2])
                values.Add(new ResponseValue(EndianBitConverter.ToUInt16(data, i), data.Skip(i + 3).Take(data[i + 2]).ToArray()));

            return values;
        }
    }
}
