/*
 * Parses the "<CFG_INFO>" and "<ASSET_INFO>" replies through ResponseFields; a reply that cannot
 * be read, or that lacks the named field, gives a Maybe made from null.
 */
using System;
using System.Collections.Generic;
using Configurator.Shared.Functional;
using SerialPortWrapper;
using UI.Core.Conventions;

namespace UI.Core.Communication.Responses
{
    public static class InfoResponse
    {
        /// <summary>
        /// "&lt;CFG_INFO&gt;FEATURES:" then the feature names joined by ','.
        /// </summary>
        public static Maybe<DeviceInfo> GetResponseValues(Response response)
        {
            var features = ResponseFields.Read(response, "<CFG_INFO>")?.GetValueOrDefault("FEATURES");
            // RemoveEmptyEntries makes "FEATURES:" give an empty feature set and makes "GNSS,,CAN"
            // give just GNSS and CAN.
            return features == null ? null : new DeviceInfo(new FwHwFeatures(features.Split(',', StringSplitOptions.RemoveEmptyEntries)));
        }

        /// <summary>
        /// "&lt;ASSET_INFO&gt;BLUENRG:" then the BlueNRG firmware version.
        /// </summary>
        public static Maybe<string> GetBlueNrgInfo(Response response)
        {
            return ResponseFields.Read(response, "<ASSET_INFO>")?.GetValueOrDefault("BLUENRG");
        }
    }
}
