/*
 * Caches hub clients for one agent: gateway clients keyed by gateway id and chamber clients keyed
 * by the agent's chamber device id. It also holds the chamber registrations (token and hub device
 * id) that chamber clients are built from. Gateways are looked up in the gateway configuration for
 * the current deployment stage. Chambers must first be put in with SetRegisteredChamber; changing
 * or removing a registration disposes the chamber's client so the next lookup rebuilds it. Every
 * client's ConnectionChanged is forwarded through DeviceConnectionChanged. All three dictionaries
 * are guarded by one lock, which methods re-enter when they call each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.RegisteredDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents.Exceptions;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.IO;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure
{
    /// <summary>
    /// Holds the chambers' registrations (keyed by the agent's chamber device id) and one open client
    /// per gateway and chamber. A gateway is known only once the deployment stage's settings hold it.
    /// </summary>
    internal class AzureDeviceClientCache
    {
        private readonly AppConfiguration appConfiguration;
        private readonly GatewayConfiguration gatewayConfiguration;
        private readonly Logger logger;
        /// <summary>
        /// One lock for all three dictionaries; it is taken again by CloseChamber from inside
        /// SetRegisteredChamber and Remove, which works because C# locks are re-entrant on the same
        /// thread.
        /// </summary>
        private readonly object cacheLock = new object();
        private readonly Dictionary<string, AzureGatewayClientWrapper> gatewayClients = new Dictionary<string, AzureGatewayClientWrapper>();
        /// <summary>
        /// Keys are the agent's chamber ids; the RegisteredChamber values hold the hub-side
        /// DeviceId and Token, which may differ from the key.
        /// </summary>
        private readonly Dictionary<string, RegisteredChamber> registeredChambers = new Dictionary<string, RegisteredChamber>();
        private readonly Dictionary<string, AzureChamberClientWrapper> chamberClients = new Dictionary<string, AzureChamberClientWrapper>();

        public AzureDeviceClientCache(AppConfiguration appConfiguration, GatewayConfiguration gatewayConfiguration, Logger logger)
        {
            this.appConfiguration = appConfiguration;
            this.gatewayConfiguration = gatewayConfiguration;
            this.logger = logger;
        }

        /// <summary>
        /// Relays the link changes of every client made here.
        /// </summary>
        internal event EventHandler<DeviceConnectionChangedArgs> DeviceConnectionChanged;

        /// <summary>
        /// Returns a copy taken under the lock, so callers can iterate it while registrations
        /// change.
        /// </summary>
        internal List<string> RegisteredDeviceIDs
        {
            get
            {
                lock (cacheLock)
                {
                    return registeredChambers.Keys.ToList();
                }
            }
        }

        /// <summary>
        /// Clients are created without being opened; opening is left to the caller
        /// (ConnectHandler).
        /// </summary>
        internal AzureGatewayClientWrapper GetOrCreateGateway(string gatewayDeviceId)
        {
            lock (cacheLock)
            {
                if (gatewayClients.TryGetValue(gatewayDeviceId, out AzureGatewayClientWrapper client))
                    return client;

                // The configuration is indexed first by deployment stage, then by gateway id; a
                // null result means the gateway is absent for this stage and ends in
                // GatewayNotRegisteredException.
                RegisteredGateway registeredGateway = gatewayConfiguration[appConfiguration.AppSettings.DeploymentStage][gatewayDeviceId];
                if (registeredGateway == null)
                    throw new GatewayNotRegisteredException(gatewayDeviceId);

                client = new AzureGatewayClientWrapper(registeredGateway, logger);
                client.ConnectionChanged += OnConnectionChanged;
                gatewayClients[gatewayDeviceId] = client;
                return client;
            }
        }

        /// <summary>
        /// Chamber clients connect to the host of their gateway.
        /// </summary>
        internal AzureChamberClientWrapper GetOrCreateChamber(string gatewayDeviceId, string deviceId)
        {
            // The gateway client is obtained first because the chamber client needs the gateway's
            // HostName; an unknown gateway therefore throws before the chamber is even checked.
            AzureGatewayClientWrapper gatewayClient = GetOrCreateGateway(gatewayDeviceId);
            lock (cacheLock)
            {
                if (chamberClients.TryGetValue(deviceId, out AzureChamberClientWrapper client))
                    return client;

                // A chamber client exists only for a registered chamber; otherwise
                // ChamberNotRegisteredException is thrown.
                if (!registeredChambers.TryGetValue(deviceId, out RegisteredChamber registeredChamber))
                    throw new ChamberNotRegisteredException(deviceId);

                client = new AzureChamberClientWrapper(registeredChamber, (gatewayClient.RegisteredDevice as RegisteredGateway).HostName, logger);
                client.ConnectionChanged += OnConnectionChanged;
                chamberClients[deviceId] = client;
                return client;
            }
        }

        internal bool IsDeviceRegistered(string deviceId)
        {
            lock (cacheLock)
            {
                return registeredChambers.ContainsKey(deviceId);
            }
        }

        /// <summary>
        /// A new token closes the chamber's client, so that the next one uses it.
        /// </summary>
        internal void SetRegisteredChamber(string deviceId, RegisteredChamber registeredChamber)
        {
            lock (cacheLock)
            {
                // A registration equal in both Token and DeviceId is ignored, so the open client
                // survives repeated identical registrations; any difference replaces the entry and
                // closes the client.
                if (registeredChambers.TryGetValue(deviceId, out RegisteredChamber known) && known.Token == registeredChamber.Token && known.DeviceId == registeredChamber.DeviceId)
                    return;

                registeredChambers[deviceId] = registeredChamber;
                CloseChamber(deviceId);
            }
        }

        /// <summary>
        /// Removing an unknown id is harmless: both the dictionary removal and CloseChamber do
        /// nothing.
        /// </summary>
        internal void Remove(string deviceId)
        {
            lock (cacheLock)
            {
                registeredChambers.Remove(deviceId);
                CloseChamber(deviceId);
            }
        }

        internal void CloseChamber(string deviceId)
        {
            lock (cacheLock)
            {
                // The client is taken out of the cache before it is disposed, so a later
                // GetOrCreateChamber builds a fresh one.
                if (chamberClients.Remove(deviceId, out AzureChamberClientWrapper client))
                    client.Dispose();
            }
        }

        internal void CloseGateway(string gatewayDeviceId)
        {
            lock (cacheLock)
            {
                if (gatewayClients.Remove(gatewayDeviceId, out AzureGatewayClientWrapper client))
                    client.Dispose();
            }
        }

        /// <summary>
        /// Forwards the event with the cache as sender; the args still name the device whose link
        /// changed.
        /// </summary>
        private void OnConnectionChanged(object sender, DeviceConnectionChangedArgs args)
        {
            DeviceConnectionChanged?.Invoke(this, args);
        }
    }
}
