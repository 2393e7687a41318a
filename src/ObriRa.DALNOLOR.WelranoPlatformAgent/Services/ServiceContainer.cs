/*
 * Holds the agent's shared dependencies and hands out one instance of each service, building it on
 * first access with the container itself plus those dependencies, so services can reach one
 * another through it. Every service receives the logger, active incidents, device controller and
 * cloud connector. Only TimersService and StartupService also get the app configuration, and
 * ErrorService also gets an error cache restored from a binary file. Because creation is lazy,
 * constructors run in whatever order the properties are first read, and a service whose
 * constructor reads another property causes that one to be built too.
 */
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.IO;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.IO;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Services
{
    internal class ServiceContainer
    {
        /// <summary>
        /// Shared dependencies, set once in the constructor and passed unchanged to the services
        /// built below.
        /// </summary>
        private readonly Logger logger;
        private readonly ActiveIncidents activeIncidents;
        private readonly AppConfiguration appConfiguration;
        private readonly IDeviceController deviceController;
        private readonly IAgentToCloudConnector agentToCloudConnector;

        /// <summary>
        /// Cache fields for the lazily built services; each stays null until its property is first
        /// read, then keeps that instance for the container's lifetime.
        /// </summary>
        private TelemetryDataService telemetryDataService;
        private ConnectService connectService;
        private DisconnectService disconnectService;
        private TimersService timersService;
        private RegisterService registerService;
        private UnregisterService unregisterService;
        private MetaDataService metaDataService;
        private StateService stateService;
        private ErrorService errorService;
        private InfoEventService infoEventService;
        private StartupService startupService;
        private ShutdownService shutdownService;
        private DiagService diagService;

        public ServiceContainer(Logger logger, ActiveIncidents activeIncidents, AppConfiguration appConfiguration, IDeviceController deviceController, IAgentToCloudConnector agentToCloudConnector)
        {
            this.logger = logger;
            this.activeIncidents = activeIncidents;
            this.appConfiguration = appConfiguration;
            this.deviceController = deviceController;
            this.agentToCloudConnector = agentToCloudConnector;
        }

        /// <summary>
        /// Exposes the same controller instance the services receive, for callers that need it
        /// without going through a service.
        /// </summary>
        internal IDeviceController DeviceController => deviceController;

        internal TelemetryDataService TelemetryDataService
        {
            get
            {
                // The ??= assignment builds the service only while the field is null, so a second
                // read returns the instance made by the first instead of a new one.
                telemetryDataService ??= new TelemetryDataService(this, logger, activeIncidents, deviceController, agentToCloudConnector);
                return telemetryDataService;
            }
        }

        public ConnectService ConnectService
        {
            get
            {
                connectService ??= new ConnectService(this, logger, activeIncidents, deviceController, agentToCloudConnector);
                return connectService;
            }
        }

        public DisconnectService DisconnectService
        {
            get
            {
                disconnectService ??= new DisconnectService(this, logger, activeIncidents, deviceController, agentToCloudConnector);
                return disconnectService;
            }
        }

        public TimersService TimersService
        {
            get
            {
                // Unlike most services, the timers service also takes the app configuration.
                timersService ??= new TimersService(this, logger, activeIncidents, deviceController, agentToCloudConnector, appConfiguration);
                return timersService;
            }
        }

        public RegisterService RegisterService
        {
            get
            {
                registerService ??= new RegisterService(this, logger, activeIncidents, deviceController, agentToCloudConnector);
                return registerService;
            }
        }

        public UnregisterService UnregisterService
        {
            get
            {
                unregisterService ??= new UnregisterService(this, logger, activeIncidents, deviceController, agentToCloudConnector);
                return unregisterService;
            }
        }

        public MetaDataService MetaDataService
        {
            get
            {
                metaDataService ??= new MetaDataService(this, logger, activeIncidents, deviceController, agentToCloudConnector);
                return metaDataService;
            }
        }

        public StateService StateService
        {
            get
            {
                stateService ??= new StateService(this, logger, activeIncidents, deviceController, agentToCloudConnector);
                return stateService;
            }
        }

        public ErrorService ErrorService
        {
            get
            {
                // CreateErrorCache runs only while this field is still null, so the cache file is
                // read at most once per container rather than on every access.
                errorService ??= new ErrorService(this, logger, activeIncidents, deviceController, agentToCloudConnector, CreateErrorCache());
                return errorService;
            }
        }

        private Caches.ErrorCache CreateErrorCache()
        {
            // The cache is persisted through a binary object file named ErrorCache.bin, wrapped by
            // the cache serializer.
            var binFile = new SerializedBinaryObjectFile("ErrorCache.bin");
            var novaErrorCache = new Caches.ErrorCache(new Caches.ErrorCacheSerializer(binFile), logger);
            // Restore runs before the cache is returned, so ErrorService receives it already
            // restored from the file.
            novaErrorCache.Restore();

            return novaErrorCache;
        }

        public InfoEventService InfoEventService
        {
            get
            {
                infoEventService ??= new InfoEventService(this, logger, activeIncidents, deviceController, agentToCloudConnector);
                return infoEventService;
            }
        }

        public StartupService StartupService
        {
            get
            {
                // The startup service is the other one that receives the app configuration, which
                // it checks before any other startup step runs.
                startupService ??= new StartupService(this, logger, activeIncidents, deviceController, agentToCloudConnector, appConfiguration);
                return startupService;
            }
        }

        public ShutdownService ShutdownService
        {
            get
            {
                shutdownService ??= new ShutdownService(this, logger, activeIncidents, deviceController, agentToCloudConnector);
                return shutdownService;
            }
        }

        public DiagService DiagService
        {
            get
            {
                diagService ??= new DiagService(this, logger, activeIncidents, deviceController, agentToCloudConnector);
                return diagService;
            }
        }

    }
}
