using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UI.Core.Communication.Commands.StoreConfiguration
{
    public sealed record SetParameter(int Id, object Value);

    /// <summary>
    /// Sets parameters that the device keeps until the store command saves them.
    /// </summary>
    public sealed class SetParametersCommand : TextCommand
    {
        private const int MaxParameterCount = 50;

        private SetParametersCommand(SetParameter[] parameters)
            : base("cfg_setparam " + string.Join(";", parameters.Select(x => $"{x.Id}:{Convert.ToString(x.Value, CultureInfo.InvariantCulture)}")))
        {
            ParameterCount = parameters.Length;
        }

        public int ParameterCount { get; }

        /// <summary>
        /// One command for each run of at most 50 parameters.
        /// </summary>
        public static IEnumerable<SetParametersCommand> Create(IEnumerable<SetParameter> parameters)
        {
            return parameters.Chunk(MaxParameterCount).Select(x => new SetParametersCommand(x));
        }
    }

    public sealed class StoreConfigurationCommand : TextCommand
    {
        public StoreConfigurationCommand() : base("cfg_store") { }
    }
}
