/*
 * Reads the "<KEYWORD>" reply into KeywordInfo from its SET and UNLOCKED flags, or into a Maybe
 * made from null when ResponseFields.Read gives null.
 */
using Configurator.Shared.Functional;
using SerialPortWrapper;
using UI.Core.Conventions;

namespace UI.Core.Communication.Responses
{
    /// <summary>
    /// "&lt;KEYWORD&gt;SET:" 0 or 1 ";UNLOCKED:" 0 or 1.
    /// </summary>
    public static class KeywordResponse
    {
        public static Maybe<KeywordInfo> GetResponseValues(Response response)
        {
            var fields = ResponseFields.Read(response, "<KEYWORD>");
            return fields == null ? null : new KeywordInfo(fields.Flag("SET"), fields.Flag("UNLOCKED"));
        }
    }
}
