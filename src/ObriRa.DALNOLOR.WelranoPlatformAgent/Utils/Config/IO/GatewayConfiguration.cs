/*
 * Caches per-stage gateway settings read through a config file provider and writes them back as
 * JSON. The cache is parsed lazily on first access and again after every save, so reads after a
 * write reflect the file's content.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.Model;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.IO
{
    public class GatewayConfiguration
    {
        private readonly IConfigFileProvider configFileProvider;
        private DeploymentStageSettings deploymentStageSettings = null;
        private bool reloadRequired = true;

        internal GatewayConfiguration(IConfigFileProvider configFileProvider)
        {
            this.configFileProvider = configFileProvider;
        }

        public DeploymentStageSettings DeploymentStageSettings
        {
            get
            {
                if (deploymentStageSettings == null || reloadRequired)
                    deploymentStageSettings = Reload();

                return deploymentStageSettings;
            }
        }

        /// <summary>
        /// Assigning one stage serializes and writes the whole settings document, not just that
        /// stage.
        /// </summary>
        public virtual GatewaySettings this[DeploymentStage deploymentStage]
        {
            // The ?? covers a stage stored with a null value; a missing stage already yields a new
            // empty GatewaySettings.
            get => DeploymentStageSettings[deploymentStage] ?? new GatewaySettings();
            set
            {
                DeploymentStageSettings[deploymentStage] = value;
                Save();
            }
        }

        internal void Save()
        {
            this.Save(DeploymentStageSettings);
        }

        private void Save(DeploymentStageSettings value)
        {
            string serialized = IotGatewayRoot.DefaultJsonConverter.Serialize(value);

            configFileProvider.Write(serialized);
            reloadRequired = true;
        }

        private DeploymentStageSettings Reload()
        {
            reloadRequired = false;

            string configJson = configFileProvider.Read();
            // When the converter yields null, an empty settings object is used instead.
            return IotGatewayRoot.DefaultJsonConverter.Deserialize<DeploymentStageSettings>(configJson) ?? new DeploymentStageSettings();
        }
    }
}
