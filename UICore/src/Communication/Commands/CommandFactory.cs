using System;
using System.Linq;
using Configurator.Shared.Functional;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Helpers.Enums.AdvancedCommand;

namespace UI.Core.Communication.Commands
{
    /// <summary>
    /// Status protocol features that a device offers.
    /// </summary>
    [Flags]
    public enum StatusProtocolFeatures
    {
        None = 0,
        LogInList = 1
    }

    /// <summary>
    /// Builds framed commands for the device's protocol version and features.
    /// </summary>
    public sealed class CommandFactory
    {
        private byte[] _protocolId;
        private StatusProtocolFeatures _features;

        /// <summary>
        /// The version's four parts become the protocol id, one byte each; an absent part is 0.
        /// </summary>
        public void UpdateProtocolVersion(Version protocolVersion)
        {
            _protocolId = new[] { protocolVersion.Major, protocolVersion.Minor, protocolVersion.Build, protocolVersion.Revision }
                .Select(x => (byte)Math.Max(x, 0))
                .ToArray();
        }

        public void UpdateStatusProtocolFeatures(StatusProtocolFeatures statusProtocolFeatures)
        {
            _features = statusProtocolFeatures;
        }

        /// <summary>
        /// Empty until a protocol version is set, and when the device lacks the feature the
        /// command needs.
        /// </summary>
        public Maybe<AdvancedCommand> CreateCommand(CommandId commandId, int argument, byte[] data)
        {
            var required = commandId == CommandId.RequestLoginListIds ? StatusProtocolFeatures.LogInList : StatusProtocolFeatures.None;
            if (_protocolId == null || !_features.HasFlag(required))
                return null;

            return new AdvancedCommand(_protocolId, commandId, argument, data);
        }
    }
}
