/*
 * Reads the "<BT_CONTROL>" reply into BluetoothControlInfo from its ENABLED flag; a reply that
 * ResponseFields.Read gives null for yields a Maybe made from null.
 */
using Configurator.Shared.Functional;
using SerialPortWrapper;
using UI.Core.Conventions;

namespace UI.Core.Communication.Responses
{
    /// <summary>
    /// "&lt;BT_CONTROL&gt;ENABLED:" 0 or 1.
    /// </summary>
    public static class BluetoothControlResponse
    {
        public static Maybe<BluetoothControlInfo> GetResponseValues(Response response)
        {
            var fields = ResponseFields.Read(response, "<BT_CONTROL>");
            return fields == null ? null : new BluetoothControlInfo(fields.Flag("ENABLED"));
        }
    }
}
