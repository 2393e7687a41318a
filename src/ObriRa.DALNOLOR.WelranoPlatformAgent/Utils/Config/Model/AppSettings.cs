using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.Model
{
    /// <summary>
    /// Root settings bound from appsettings.json by property name.
    /// </summary>
    public class AppSettings
    {
        /// <summary>
        /// The stage is written and read by its name, not its numeric value.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public virtual DeploymentStage DeploymentStage { get; set; }
        public virtual List<int> SupportedControllerTypes { get; set; } = new List<int>();
        public string ClientId { get; set; }
        public NetworkSettings SimpatiAdapter { get; set; }
        /// <summary>
        /// Defines where to connert to the Simulation Server, here you can simulate chambers. 
        /// If none should be used, leave empty
        /// </summary>
        public NetworkSettings SimServ { get; set; }
        public ProxySettings Proxy { get; set; }
        public string WebApiUrl { get; set; }
        /// <summary>
        /// Interval of the monitoring timer; zero or less gives a timer interval the timer class
        /// rejects.
        /// </summary>
        public int TelemetryHotDataIntervalSeconds { get; set; }
        /// <summary>
        /// Defaults to 14 when the file omits it.
        /// </summary>
        public int DeleteLogFilesAfterDays { get; set; } = 14;
    }
}
