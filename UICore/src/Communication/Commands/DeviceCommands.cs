/*
 * Defines the text commands of the device protocol: each class passes its fixed command text to
 * TextCommand. Commands without arguments expose one shared Default instance behind a private
 * constructor. SimPinOperationCommand alone is built per call, since its text carries the
 * operation code and the PINs. UartBootModeStatusCommand also describes how its reply is laid out,
 * and ExitTranspModeCommand names the reply that confirms it.
 */
using UI.Core.Conventions;

namespace UI.Core.Communication.Commands
{
    public sealed class ConnectCommand : TextCommand
    {
        public static readonly ConnectCommand Default = new ConnectCommand();

        private ConnectCommand() : base("cfg_connect") { }
    }

    /// <summary>
    /// The device does not reply.
    /// </summary>
    public sealed class DisconnectCommand : TextCommand
    {
        public static readonly DisconnectCommand Default = new DisconnectCommand();

        private DisconnectCommand() : base("cfg_disconnect") { }
    }

    public sealed class InfoCommand : TextCommand
    {
        public static readonly InfoCommand Default = new InfoCommand();

        private InfoCommand() : base("cfg_info") { }
    }

    public sealed class AssetInfoCommand : TextCommand
    {
        public static readonly AssetInfoCommand Default = new AssetInfoCommand();

        private AssetInfoCommand() : base("asset_info") { }
    }

    /// <summary>
    /// The device does not reply.
    /// </summary>
    public sealed class EnableLogCommand : TextCommand
    {
        public static readonly EnableLogCommand Default = new EnableLogCommand();

        private EnableLogCommand() : base("log_enable") { }
    }

    public sealed class DisableLogCommand : TextCommand
    {
        public static readonly DisableLogCommand Default = new DisableLogCommand();

        private DisableLogCommand() : base("log_disable") { }
    }

    /// <summary>
    /// The reply is ResponseBase followed by a value of ValueLength characters.
    /// </summary>
    public sealed class UartBootModeStatusCommand : TextCommand
    {
        public static readonly UartBootModeStatusCommand Default = new UartBootModeStatusCommand();

        private UartBootModeStatusCommand() : base("uart_boot_status") { }

        /// <summary>
        /// A reply such as "&lt;UART_BOOT_STATUS&gt;1" splits into this base and a value one
        /// character long, as ValueLength gives.
        /// </summary>
        public string ResponseBase => "<UART_BOOT_STATUS>";

        public int ValueLength => 1;
    }

    public sealed class ReadConfigurationCommand : TextCommand
    {
        public static readonly ReadConfigurationCommand Default = new ReadConfigurationCommand();

        private ReadConfigurationCommand() : base("cfg_read") { }
    }

    public sealed class SimPinOperationCommand : TextCommand
    {
        /// <summary>
        /// The text is the operation code as an integer, then the current PIN and the new PIN,
        /// split by ';'. A null PIN becomes an empty field, so code N with currentPin "1234" and
        /// newPin null gives "sim_pin N;1234;".
        /// </summary>
        public SimPinOperationCommand(SimPinOperationCode operationCode, string currentPin, string newPin)
            : base($"sim_pin {(int)operationCode};{currentPin};{newPin}")
        {
        }
    }

    /// <summary>
    /// The device restarts without a reply.
    /// </summary>
    public sealed class RebootCommand : TextCommand
    {
        public static readonly RebootCommand Default = new RebootCommand();

        private RebootCommand() : base("cfg_reboot") { }
    }

    /// <summary>
    /// Only a device in transparent mode answers with Response.
    /// </summary>
    public sealed class ExitTranspModeCommand : TextCommand
    {
        /// <summary>
        /// Because this is a const, callers can compare a reply with it without going through
        /// Default.
        /// </summary>
        public const string Response = "<EXIT_TRANSP>";

        public static readonly ExitTranspModeCommand Default = new ExitTranspModeCommand();

        private ExitTranspModeCommand() : base("exit_transp") { }
    }
}
