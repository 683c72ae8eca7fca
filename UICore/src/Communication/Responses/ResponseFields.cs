using System;
using System.Collections.Generic;
using System.Linq;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses
{
    /// <summary>
    /// Reads text replies: a prefix, the reply's value, and an end marker.
    /// </summary>
    internal static class ResponseFields
    {
        /// <summary>
        /// The text between prefix and end, or null when the reply is not framed by them.
        /// </summary>
        public static string Value(Response response, string prefix, string end = Constants.Cr)
        {
            var text = response.Text;
            if (!text.StartsWith(prefix, StringComparison.Ordinal) || !text.EndsWith(end, StringComparison.Ordinal))
                return null;

            return text.Substring(prefix.Length, text.Length - prefix.Length - end.Length);
        }

        /// <summary>
        /// The key:value pairs, joined by ';', between prefix and end; null when the reply is not
        /// framed by them.
        /// </summary>
        public static Dictionary<string, string> Read(Response response, string prefix, string end = Constants.Cr)
        {
            return Value(response, prefix, end)?
                .Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Split(':', 2))
                .ToDictionary(x => x[0], x => x.Length > 1 ? x[1] : string.Empty);
        }

        public static bool Flag(this Dictionary<string, string> fields, string key) => fields.GetValueOrDefault(key) == "1";
    }
}
