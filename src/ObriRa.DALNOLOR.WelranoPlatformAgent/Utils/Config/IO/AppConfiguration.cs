/*
 * Supplies application settings. They are bound either from a required appsettings.json that
 * reloads on change or, in tests, from a fixed instance.
 */
using Microsoft.Extensions.Configuration;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.Model;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.IO
{
    public class AppConfiguration
    {
        public const string PathToConfigFile = "appsettings.json";

        private readonly IConfiguration config;
        private AppSettings appSettings;

        public AppConfiguration()
        {
            this.config = new ConfigurationBuilder().AddJsonFile(PathToConfigFile, optional: false, reloadOnChange: true)
                .Build();
        }

        /// <summary>
        /// Used for testing.
        /// </summary>
        internal AppConfiguration(AppSettings appSettings)
        {
            this.appSettings = appSettings;
        }

        /// <summary>
        /// Without an injected instance, every access binds a new AppSettings object from the
        /// current configuration.
        /// </summary>
        public virtual AppSettings AppSettings => appSettings ?? config.Get<AppSettings>();
    }
}
