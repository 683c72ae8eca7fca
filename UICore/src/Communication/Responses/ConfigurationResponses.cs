using System.Collections.Generic;
using System.Linq;
using Configurator.Shared.Functional;
using SerialPortWrapper;
using UI.Core.Conventions;

namespace UI.Core.Communication.Responses
{
    /// <summary>
    /// "&lt;CFG_READ&gt;" then id:value pairs joined by ';', ended by the bytes 23 28 20 0 13.
    /// </summary>
    public static class ReadConfigurationResponse
    {
        private const string End = "\u0017\u001c\u0014\0\r";

        public static Maybe<List<ResponseValue>> GetResponseValues(Response response)
        {
            var fields = ResponseFields.Read(response, "<CFG_READ>", End);
            if (fields == null || !fields.Keys.All(x => int.TryParse(x, out _)))
                return null;

            return fields.Select(x => new ResponseValue(int.Parse(x.Key), x.Value)).ToList();
        }
    }

    /// <summary>
    /// "&lt;SETPARAM_RESULT&gt;" then how many parameters the device took.
    /// </summary>
    public static class SetParametersResponse
    {
        /// <summary>
        /// The count as the only value; no value when the reply is another.
        /// </summary>
        public static List<ResponseValue> GetResponseValues(Response response)
        {
            var count = ResponseFields.Value(response, "<SETPARAM_RESULT>");
            return count == null ? new List<ResponseValue>() : new List<ResponseValue> { new ResponseValue(0, count) };
        }
    }

    /// <summary>
    /// "&lt;CFG_STORE&gt;" then 1 when stored, 0 when refused.
    /// </summary>
    public static class StoreConfigurationResponse
    {
        public static Maybe<List<ResponseValue>> GetResponseValues(Response response)
        {
            var stored = ResponseFields.Value(response, "<CFG_STORE>");
            return stored == null ? null : new List<ResponseValue> { new ResponseValue(0, stored) };
        }
    }
}
