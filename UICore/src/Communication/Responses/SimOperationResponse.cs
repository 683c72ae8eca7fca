/*
 * Reads the "<SIM_PIN>" reply into SimOperationInfo from its OK flag and the count of attempts
 * left.
 */
using System.Collections.Generic;
using Configurator.Shared.Functional;
using SerialPortWrapper;
using UI.Core.Conventions;

namespace UI.Core.Communication.Responses
{
    /// <summary>
    /// "&lt;SIM_PIN&gt;OK:" 0 or 1 ";ATTEMPTS:" the attempts left.
    /// </summary>
    public static class SimOperationResponse
    {
        public static Maybe<SimOperationInfo> GetResponseValues(Response response)
        {
            var fields = ResponseFields.Read(response, "<SIM_PIN>");
            // A missing or non-numeric ATTEMPTS field yields no value, even when the OK flag is
            // present.
            if (fields == null || !int.TryParse(fields.GetValueOrDefault("ATTEMPTS"), out var attemptsLeft))
                return null;

            return new SimOperationInfo(fields.Flag("OK"), attemptsLeft);
        }
    }
}
