/*
 * Builds the gateway agent's whole object graph by hand and drives its lifecycle through the
 * IGatewayRootService interface. Startup creates the logger first, because the greeting and every
 * later component use it. It then constructs all dependencies, sets up health status, starts log
 * housekeeping and runs the startup service. Shutdown runs the shutdown service and then disposes
 * housekeeping. All instance fields stay null until Startup has run, so the other interface
 * members depend on Startup being called first. The static constructor creates two JSON converters
 * shared by the whole process.
 */
using ObriRa.DALNOLOR.WelranoPlatformAgent.Health;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Services;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.IO;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.IO;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Json;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent
{
    public class IotGatewayRoot : IGatewayRootService
    {
        private ServiceContainer serviceContainer = null;
        private Logger logger = null;
        private HealthStatusBuilder healthStatusBuilder = null;
        private IDateTimeProvider dateTimeProvider = null;
        private ActiveIncidents activeIncidents = null;
        private GatewayConfiguration gatewayConfiguration = null;
        private AppConfiguration appConfiguration = null;
        private Connectors.AgentToDevices.IDeviceController deviceController = null;
        private Connectors.AgentToCloud.IAgentToCloudConnector agentToCloudConnector = null;
        private BugReport.IBugReporter bugReporter = null;
        private DailyHousekeeping dailyHousekeeping = null;

        /// <summary>
        /// These explicit interface members only expose the composed fields, so they return null if
        /// read before Startup.
        /// </summary>
        Logger IGatewayRootService.Logger => logger;
        HealthStatusBuilder IGatewayRootService.HealthStatusBuilder => healthStatusBuilder;
        GatewayConfiguration IGatewayRootService.GatewayConfiguration => gatewayConfiguration;
        AppConfiguration IGatewayRootService.AppConfiguration => appConfiguration;
        ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices.IDeviceController IGatewayRootService.DeviceController => deviceController;

        /// <summary>
        /// Shared by every instance; AzureJsonConverter is the one handed to AzureDataSerializer in
        /// ComposeDependencies.
        /// </summary>
        public static IJsonConverter DefaultJsonConverter { get; private set; }
        public static IJsonConverter AzureJsonConverter { get; private set; }

        /// <summary>
        /// Runs once before the type is first used, so both converters exist before any instance's
        /// Startup.
        /// </summary>
        static IotGatewayRoot()
        {
            DefaultJsonConverter = new JsonConverterNewtonsoftImpl(new DefaultJsonSettings());
            AzureJsonConverter = new JsonConverterNewtonsoftImpl(new Connectors.AgentToCloud.Azure.JsonObjects.AzureJsonSettings());
        }

        #region IotGatewayRoot public implementations

        /// <summary>
        /// The order is required: ComposeLogger must come before LogGreetingMessage and
        /// ComposeDependencies because both use logger. healthStatusBuilder and dailyHousekeeping
        /// are null until ComposeDependencies has run. The startup service runs last, so everything
        /// it reaches is already built.
        /// </summary>
        void IGatewayRootService.Startup()
        {
            ComposeLogger();
            LogGreetingMessage();
            ComposeDependencies();
            healthStatusBuilder.Setup();
            // Start runs the first housekeeping pass on this thread before the timer starts, so
            // startup waits for that pass.
            dailyHousekeeping.Start();
            serviceContainer.StartupService.Execute(new WelranoPlatformAgent.Services.Service.ServiceExecutionArgs());
        }

        void IGatewayRootService.Shutdown()
        {
            // The shutdown service runs before housekeeping is disposed, and the final message is
            // logged after both.
            serviceContainer.ShutdownService.Execute(new WelranoPlatformAgent.Services.Service.ServiceExecutionArgs());
            dailyHousekeeping.Dispose();
            logger.Log("Main", LogLevel.Info, "WELRANO IOT GATEWAY SHUTDOWN");
        }

        #endregion IotGatewayRoot public implementations

        #region private implementations

        private void ComposeLogger()
        {
            logger = new Logger(new LoggingProviderLog4NetImpl());
        }

        private void LogGreetingMessage()
        {
            logger.Log("Main", LogLevel.Info, "-------------------------");
            logger.Log("Main", LogLevel.Info, "WELRANO IOT GATEWAY STARTUP");
            logger.Log("Main", LogLevel.Info, "-------------------------");
        }

        /// <summary>
        /// Each constructor receives only objects built on earlier lines, so reordering them would
        /// pass nulls. The device controller core is wrapped by PrefetchedDeviceData, and the Azure
        /// connector is wrapped for logging. The service container gets the logging wrapper, while
        /// HealthStatusBuilder gets the unwrapped Azure connector.
        /// </summary>
        private void ComposeDependencies()
        {
            appConfiguration = new AppConfiguration();
            dateTimeProvider = new DateTimeProvider();
            activeIncidents = new ActiveIncidents(dateTimeProvider, logger);
            // A relative path, so the settings file is resolved against the process working
            // directory.
            var configFromFile = new ConfigFileProviderImpl(@"gatewaysettings.json");
            gatewayConfiguration = new GatewayConfiguration(configFromFile);
            var agentToDevicesConnector = new Connectors.AgentToDevices.SimServ.AgentToDevicesConnectorSimServImpl(appConfiguration, logger);
            var hardwareIdFactory = new DataModel.HardwareIdFactory(gatewayConfiguration);
            var deviceControllerCore = new Connectors.AgentToDevices.DeviceControllerImpl(agentToDevicesConnector, appConfiguration, hardwareIdFactory, logger, activeIncidents);
            deviceController = new Connectors.AgentToDevices.PrefetchedDeviceData(deviceControllerCore, logger, activeIncidents);
            var azureGatewayDeviceClientCache = new Connectors.AgentToCloud.Azure.AzureDeviceClientCache(appConfiguration, gatewayConfiguration, logger);
            var sendEventStatistics = new Connectors.AgentToCloud.Azure.ProcessHandler.SendEventStatistics(dateTimeProvider);
            // The message queue is serialized in binary form to "PriorityMessageQueue.bin", which
            // is also relative to the working directory.
            var messageQueue = new Connectors.AgentToCloud.Azure.MessageQueuing.MessageQueue(new Connectors.AgentToCloud.Azure.MessageQueuing.MessageQueueSerializerBinaryImpl(new SerializedBinaryObjectFile("PriorityMessageQueue.bin")), logger, activeIncidents);
            var azureDataSerializer = new Connectors.AgentToCloud.Azure.AzureDataSerializer(AzureJsonConverter);
            var sendEventHandler = new Connectors.AgentToCloud.Azure.ProcessHandler.SendEventHandler(azureGatewayDeviceClientCache, messageQueue, sendEventStatistics, azureDataSerializer, activeIncidents, logger);
            var connectHandler = new Connectors.AgentToCloud.Azure.ProcessHandler.ConnectHandler(azureGatewayDeviceClientCache, logger);
            var publishMetaDataHandler = new Connectors.AgentToCloud.Azure.ProcessHandler.PublishMetaDataHandler(azureGatewayDeviceClientCache, logger);
            var registrationProcessHandler = new Connectors.AgentToCloud.Azure.ProcessHandler.RegistrationProcessHandler(azureGatewayDeviceClientCache, logger);
            var agentToCloudConnectorAzure = new Connectors.AgentToCloud.Azure.AgentToCloudConnectorAzureImpl(sendEventHandler, registrationProcessHandler, publishMetaDataHandler, connectHandler);
            agentToCloudConnector = new Connectors.AgentToCloud.Helper.AgentToCloudConnectorLoggingWrapperImpl(agentToCloudConnectorAzure, logger);
            serviceContainer = new ServiceContainer(logger, activeIncidents, appConfiguration, deviceController, agentToCloudConnector);
            healthStatusBuilder = new HealthStatusBuilder(serviceContainer, agentToCloudConnectorAzure, activeIncidents);
            // Bug reports use their own converter with FileJsonSettings, which indents the output,
            // instead of either static converter.
            var bugReportJsonConverter = new JsonConverterNewtonsoftImpl(new FileJsonSettings());
            var compressionProvider = new BugReport.CompressionProviderSharpZipLib();
            bugReporter = new BugReport.BugReporterImpl(healthStatusBuilder, bugReportJsonConverter, compressionProvider, serviceContainer, dateTimeProvider);
            dailyHousekeeping = new DailyHousekeeping(appConfiguration, logger);
        }

        /// <summary>
        /// Reads the settings for the current deployment stage, adds or updates the gateway, and
        /// writes the settings back through the indexer. It then clears the GATEWAY_NOT_REGISTERED
        /// incident keyed by this gateway's device id and asks the startup service to register
        /// devices.
        /// </summary>
        void IGatewayRootService.SetRegisteredGateway(DataModel.RegisteredDevices.RegisteredGateway registeredGateway)
        {
            var deploymentStage = appConfiguration.AppSettings.DeploymentStage;
            var gatewaySettings = gatewayConfiguration[deploymentStage];
            gatewaySettings.AddOrUpdate(registeredGateway);
            gatewayConfiguration[deploymentStage] = gatewaySettings;
            activeIncidents.RemoveIncidentAndLog(new AgentIncidentKey(AgentIncidentCode.GATEWAY_NOT_REGISTERED, registeredGateway.GatewayDeviceId));
            serviceContainer.StartupService.RegisterDevices();
        }

        string IGatewayRootService.CreateDiagnosticReport(System.IO.Stream outputStream)
        {
            // This delegates to the bug reporter, which exists only after Startup has composed it.
            return bugReporter.CreateDiagnosticReport(outputStream);
        }
        #endregion  // private implementations
    }
}
