/*
 * Holds a hardware id and the gateway settings for each deployment stage.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.Model
{
    public class DeploymentStageSettings
    {
        public string HardwareId { get; set; }

        [JsonConverter(typeof(StringEnumDictionaryConverter<DeploymentStage, GatewaySettings>))]
        public Dictionary<DeploymentStage, GatewaySettings> GatewaySettingsPerStage { get; set; } = new Dictionary<DeploymentStage, GatewaySettings>();

        public GatewaySettings this[DeploymentStage deploymentStage]
        {
            // A missing stage returns a new empty GatewaySettings without storing it. Changes to
            // that object are lost unless it is assigned back through the setter, which adds or
            // replaces the entry.
            get {
                if (GatewaySettingsPerStage.ContainsKey(deploymentStage)) {
                    return GatewaySettingsPerStage[deploymentStage];
                }
                else
                {
                    return new GatewaySettings();
                }
            }
            set => GatewaySettingsPerStage[deploymentStage] = value;
        }
    }
}
