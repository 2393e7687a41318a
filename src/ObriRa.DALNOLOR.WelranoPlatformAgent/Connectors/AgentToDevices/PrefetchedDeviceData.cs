/*
 * Keeps a locked cache of the gateway, chambers, telemetry and operating info read from an inner
 * device controller, and serves all reads from that cache. Startup runs a background loop that
 * refreshes the cache and sleeps 100 ms between iterations. One iteration in ten does a complete
 * refresh; the others do a slim refresh that falls back to a complete one when the set of chamber
 * indices has changed. A complete refresh rebuilds both chamber indexes, then hands the old and
 * new snapshots to DeviceChanges and raises the matching events outside the lock. Device calls
 * also run outside the lock, so readers are not blocked while the inner controller is queried.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices.SimpatiMock;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents.Exceptions;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Constants;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices
{
    /// <summary>
    /// Exposes the read side of IDeviceController from cached data and forwards the inner
    /// controller's readiness changes.
    /// </summary>
    class PrefetchedDeviceData : IDeviceController, IDisposable, IDeviceChangesListener
    {
        public event EventHandler<bool> GatewayReadyChanged;

        public event EventHandler<Chamber> ChamberAdded;
        public event EventHandler<Chamber> ChamberRemoved;
        public event EventHandler<ChamberListChangedEventArgs> ChamberListChanged;
        public event EventHandler<Chamber> ChamberProfileChanged;
        public event EventHandler<Chamber> ChamberMetaDataChanged;
        public event EventHandler<Gateway> GatewayMetaDataChanged;
        public event EventHandler<Chamber> ChambersWithChangedConnections;

        /// <summary>
        /// With metaDataCounter cycling 0..9, the complete refresh runs when the counter is 0, so
        /// iterations 0, 10, 20 and so on are complete and the rest are slim.
        /// </summary>
        private const int FetchMetadataEachIteration = 10;
        private Gateway gateway;
        /// <summary>
        /// Both indexes hold the same Chamber instances, so updates a slim refresh makes through
        /// chambersByIndex are also seen through a serial-number lookup.
        /// </summary>
        private Dictionary<ChamberSerialNumber, Chamber> chambersBySerialNum = new Dictionary<ChamberSerialNumber, Chamber>();
        private Dictionary<int, Chamber> chambersByIndex = new Dictionary<int, Chamber>();
        /// <summary>
        /// The telemetry and operating-info maps are replaced as whole dictionaries under the lock,
        /// never changed entry by entry.
        /// </summary>
        private Dictionary<int, TelemetryDataSet> chamberTelemetry = new Dictionary<int, TelemetryDataSet>();
        private Dictionary<int, ChamberOperatingInfo> chamberOperatingInfo = new Dictionary<int, ChamberOperatingInfo>();
        /// <summary>
        /// Compares the initial and final snapshots of a complete refresh and returns what was
        /// added, removed or changed.
        /// </summary>
        private DeviceChanges chamberChanges = new DeviceChanges();


        private readonly IDeviceController deviceController;
        private readonly Utils.Logging.Logger logger;
        private readonly ActiveIncidents activeIncidents;
        private Thread updateDeviceDataThread;
        private object deviceDataLock = new object();
        /// <summary>
        /// Volatile because these flags are written by the refresh thread and read by callers on
        /// other threads.
        /// </summary>
        private volatile bool keepRunning = true;
        private volatile bool firstDeviceDataArrived = false;
        /// <summary>
        /// Reset to 0 when a slim refresh throws, which forces a complete refresh on the next
        /// iteration.
        /// </summary>
        private volatile int metaDataCounter = 0;
        /// <summary>
        /// Stays false until one refresh iteration has finished without throwing, even if the inner
        /// controller already reports ready.
        /// </summary>
        public bool GatewayReady {
            get {
                return firstDeviceDataArrived && deviceController.GatewayReady;
            }
        }

        public PrefetchedDeviceData(IDeviceController innerDeviceController, Utils.Logging.Logger logger, ActiveIncidents activeIncidents)
        {
            deviceController = innerDeviceController;
            this.activeIncidents = activeIncidents;
            this.logger = logger;

            deviceController.GatewayReadyChanged += DeviceController_GatewayReadyChanged;
        }

        private void DeviceController_GatewayReadyChanged(object sender, bool ready)
        {
            // Chambers are marked offline before readiness is forwarded, so handlers of
            // GatewayReadyChanged already see them disconnected.
            if (!ready)
            {
                SetAllChambersOfflineAndReportConnectionChanges();
            }
            GatewayReadyChanged?.Invoke(this, ready);
        }

        /// <summary>
        /// Only chambers that were connected are reported, so chambers that were already offline
        /// raise no duplicate event. The events are raised after the lock is released, so handlers
        /// run without holding deviceDataLock.
        /// </summary>
        private void SetAllChambersOfflineAndReportConnectionChanges()
        {
            var chambersOnline = new List<Chamber>();

            lock (deviceDataLock)
            {
                foreach (var chamber in chambersByIndex.Values)
                {
                    if (chamber.Connected)
                    {
                        chamber.Connected = false;
                        chambersOnline.Add(chamber);
                    }
                }

                // Clears Connected on the serial-number index as well.
                foreach (var chamber in chambersBySerialNum.Values)
                {
                    chamber.Connected = false;
                }
            }


            foreach (var chamber in chambersOnline)
            {
                logger.Log("Agent2Devices", LogLevel.Debug, "Simpati offline. Invoke changed connection for device " + chamber.DeviceId + ".");
                ChambersWithChangedConnections?.Invoke(this, chamber);
            }
        }

        public void Startup()
        {
            // Resetting the flag lets the loop be started again after Shutdown.
            keepRunning = true;
            updateDeviceDataThread = new Thread(RefreshDeviceDataLoop);
            updateDeviceDataThread.Start();
        }

        public void Shutdown()
        {
            keepRunning = false;
            // Waits at most 10 s, because the loop only sees the flag after its current refresh
            // and its 100 ms sleep.
            updateDeviceDataThread?.Join(10000);
        }

        /// <summary>
        /// Any failure is reported, as an incident for AgentException or as a log entry otherwise,
        /// and the loop carries on with its next iteration.
        /// </summary>
        private void RefreshDeviceDataLoop(object obj)
        {
            while (keepRunning)
            {
                try
                {
                    RefreshDeviceDataOnce();
                }catch(AgentException e)
                {
                    activeIncidents.AddIncidentAndLog(e);
                }
                catch (Exception e)
                {
                    logger.Log("Agent2Devices", e);
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Example: with the counter at 3, a slim refresh is tried and becomes a complete one if it
        /// returns false; the counter then moves to 4. If either refresh throws, the lines below
        /// are skipped, so the counter does not advance and firstDeviceDataArrived stays unchanged.
        /// </summary>
        internal void RefreshDeviceDataOnce()
        {
            if(metaDataCounter == 0)
            {
                RefreshDeviceDataComplete();
            }else if (!TryRefreshDeviceDataSlim())
            {
                RefreshDeviceDataComplete();
            }

            metaDataCounter++;
            if(metaDataCounter == FetchMetadataEachIteration)
            {
                metaDataCounter = 0;
            }

            if (!firstDeviceDataArrived)
            {
                firstDeviceDataArrived = true;
            }
        }

        /// <summary>
        /// All inner-controller calls happen before the lock is taken. Inside it, the previous
        /// gateway and chambers are recorded as the initial state and the cache is swapped to the
        /// fresh data.
        /// </summary>
        private void RefreshDeviceDataComplete()
        {
            DeviceChanges.CalculateChangesInput calculateChangesInput = new DeviceChanges.CalculateChangesInput();

            Gateway finalGateway = deviceController.GetGateway();

            // Use copy to prevent possible inconsistencies due to parallel modification
            var freshChambers = deviceController.GetChambers();

            var telemetryPerChamber = GetTelemetryPerChamber(freshChambers);
            var operatingInfoPerChamber = GetOperatingInfoPerChamber(freshChambers);

            lock (deviceDataLock)
            {
                calculateChangesInput.InitialGateway = gateway;
                calculateChangesInput.FinalGateway = finalGateway;
                // Copied before the Clear calls below, so the comparison still sees the previous
                // chambers.
                calculateChangesInput.InitialChambers = new Dictionary<int, Chamber>(chambersByIndex);
                gateway = finalGateway;

                chambersBySerialNum.Clear();
                chambersByIndex.Clear();

                // A null chamber list leaves both indexes empty.
                if (freshChambers != null)
                {
                    foreach (var chamber in freshChambers)
                    {
                        chamber.DataRefreshedAt = DateTime.UtcNow;
                        chambersBySerialNum[chamber.SerialNumber] = chamber;
                        chambersByIndex[chamber.Index] = chamber;
                    }
                }

                // Copied so that later changes to chambersByIndex do not alter the snapshot being
                // compared.
                calculateChangesInput.FinalChambers = new Dictionary<int, Chamber>(chambersByIndex);

                chamberTelemetry = telemetryPerChamber;
                chamberOperatingInfo = operatingInfoPerChamber;
            }

            // Run outside the lock, so event handlers may call back into the getters.
            ProcessChanges(calculateChangesInput);
        }

        /// <summary>
        /// Events fire in a fixed order: connection changes, removals, additions, one list change
        /// if anything was added or removed, gateway metadata, chamber metadata, then profiles.
        /// </summary>
        private void ProcessChanges(DeviceChanges.CalculateChangesInput input)
        {
            DeviceChanges.CalculateChangesResult changes = chamberChanges.CalculateChanges(input);

            foreach (var chamber in changes.ChambersWithChangedConnections)
            {
                var onlineOrOffline = chamber.Connected ? "online" : "offline";
                logger.Log("Agent2Devices", LogLevel.Debug, "Chamber " + onlineOrOffline + ". Invoke changed connection for device " + chamber.DeviceId + ".");
                ChambersWithChangedConnections?.Invoke(this, chamber);
            }
                
            foreach (var chamber in changes.ChambersRemoved)
            {
                ChamberRemoved?.Invoke(this, chamber);
            }

            foreach (var chamber in changes.ChambersAdded)
            {
                ChamberAdded?.Invoke(this, chamber);
            }

            if(changes.ChambersRemoved.Count > 0 || changes.ChambersAdded.Count > 0) { 
                ChamberListChanged?.Invoke(this, new ChamberListChangedEventArgs(input.FinalGateway.DeviceId, new List<Chamber>(input.FinalChambers.Values)));
            }

            if (changes.GatewayMetaDataChanged)
            {
                GatewayMetaDataChanged?.Invoke(this, input.FinalGateway);
            }

            foreach (var chamber in changes.ChambersWithChangedMetaData)
            {
                ChamberMetaDataChanged?.Invoke(this, chamber);
            }

            foreach (var chamber in changes.ChambersWithChangedProfiles)
            {
                ChamberProfileChanged?.Invoke(this, chamber);
            }
        }

        /// <summary>
        /// Resetting the counter before rethrowing makes the next iteration a complete refresh.
        /// </summary>
        private bool TryRefreshDeviceDataSlim()
        {
            try
            {
                return RefreshDeviceDataSlim();
            }catch
            {
                metaDataCounter = 0;
                throw;
            }
        }

        /// <summary>
        /// Returns false without touching the cache when the chamber set differs, so the caller can
        /// do a complete refresh instead. Telemetry and operating info are fetched for the cached
        /// chambers rather than the slim ones.
        /// </summary>
        private bool RefreshDeviceDataSlim()
        {
            var freshChambers = deviceController.GetChambersSlim();

            if (CompleteRefreshRequired(freshChambers))
            {
                return false;
            }

            var telemetryPerChamber = GetTelemetryPerChamber(chambersByIndex.Values);
            var operatingInfoPerChamber = GetOperatingInfoPerChamber(chambersByIndex.Values);

            lock (deviceDataLock)
            {
                if(freshChambers != null)
                {
                    foreach (var chamber in freshChambers)
                    {
                        chamber.DataRefreshedAt = DateTime.UtcNow;
                        // Only the errors, archiving rate and refresh time are copied onto cached chambers.
                        // Other fields keep their values until the next complete refresh.
                        if (chambersByIndex.ContainsKey(chamber.Index))
                        {
                            chambersByIndex[chamber.Index].Errors = chamber.Errors;
                            chambersByIndex[chamber.Index].ArchivingRateInSeconds = chamber.ArchivingRateInSeconds;
                            chambersByIndex[chamber.Index].DataRefreshedAt = chamber.DataRefreshedAt;
                        }
                    }   
                }

                chamberTelemetry = telemetryPerChamber;
                chamberOperatingInfo = operatingInfoPerChamber;
            }

            return true;
        }

        /// <summary>
        /// Example: cached indices {1, 2} against slim {2, 1} gives false; against {1, 3} the
        /// counts match but 3 is unknown, so it gives true. A null slim list needs a complete
        /// refresh only if chambers are cached.
        /// </summary>
        internal bool CompleteRefreshRequired(List<Chamber> chambersSlim)
        {
            if(chambersSlim == null)
            {
                return chambersByIndex != null && chambersByIndex.Count > 0;
            }

            if(chambersSlim.Count != chambersByIndex.Count)
            {
                return true;
            }

            foreach(var chamberSlim in chambersSlim)
            {
                if(chambersByIndex.ContainsKey(chamberSlim.Index) == false)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Makes one inner call per chamber. Any exception propagates, and the cached map stays as
        /// it was.
        /// </summary>
        private Dictionary<int, ChamberOperatingInfo> GetOperatingInfoPerChamber(IEnumerable<Chamber> chambers)
        {
            var info = new Dictionary<int, ChamberOperatingInfo>();
            if (chambers != null)
            {
                foreach (var chamber in chambers)
                {
                    info[chamber.Index] = deviceController.GetChamberOperatingInfo(chamber.Index);
                }
            }

            return info;
        }


        /// <summary>
        /// Entries are keyed by chamber index, like the operating-info map.
        /// </summary>
        private Dictionary<int, TelemetryDataSet> GetTelemetryPerChamber(IEnumerable<Chamber> chambers)
        {
            var telemetry = new Dictionary<int, TelemetryDataSet>();
            if (chambers != null)
            {
                foreach (var chamber in chambers)
                {
                    telemetry[chamber.Index] = deviceController.GetTelemetryDataSet(chamber);
                }
            }

            return telemetry;
        }

        public Gateway GetGateway()
        {
            lock (deviceDataLock)
            {
                return gateway;
            }
        }

        /// <summary>
        /// Returns the cached instance itself, or null when the serial number is unknown.
        /// </summary>
        public Chamber GetChamber(ChamberSerialNumber serialNumber)
        {
            ExceptionUtils.VerifyNotNull(serialNumber, nameof(serialNumber));

            lock (deviceDataLock)
            {
                chambersBySerialNum.TryGetValue(serialNumber, out Chamber chamber);
                return chamber;
            }
        }

        public Chamber GetChamber(int index)
        {
            lock (deviceDataLock)
            {
                chambersByIndex.TryGetValue(index, out Chamber chamber);
                return chamber;
            }
        }

        /// <summary>
        /// The list is new, but its Chamber objects are the cached ones.
        /// </summary>
        public List<Chamber> GetChambers()
        {
            lock (deviceDataLock)
            {
                return new List<Chamber>(chambersByIndex.Values);
            }
        }

        /// <summary>
        /// The gateway comes first when present, followed by the chambers.
        /// </summary>
        public List<Device> GetAllDevices()
        {
            lock (deviceDataLock)
            {
                List<Device> devices = new List<Device>();
                if(gateway != null)
                {
                    devices.Add(gateway);
                }
                
                devices.AddRange(chambersByIndex.Values);
                return devices;
            }
        }

        /// <summary>
        /// Copies only the three fields that the slim refresh itself reads from the inner
        /// controller.
        /// </summary>
        public List<Chamber> GetChambersSlim()
        {
            lock (deviceDataLock)
            {
                List<Chamber> slimChambers = new List<Chamber>();
                foreach(var chamber in chambersByIndex.Values)
                {
                    Chamber slimChamber = new Chamber
                    {
                        Index = chamber.Index,
                        Errors = chamber.Errors,
                        ArchivingRateInSeconds = chamber.ArchivingRateInSeconds
                    };

                    slimChambers.Add(slimChamber);
                }

                return slimChambers;
            }
        }

        /// <summary>
        /// Looks the entry up by chamber index only, and returns null when there is none.
        /// </summary>
        public TelemetryDataSet GetTelemetryDataSet(Chamber chamber)
        {
            ExceptionUtils.VerifyNotNull(chamber, nameof(chamber));

            lock (deviceDataLock)
            {
                chamberTelemetry.TryGetValue(chamber.Index, out TelemetryDataSet telemetry);
                return telemetry;
            }
        }

        public ChamberOperatingInfo GetChamberOperatingInfo(int chamberIndex)
        {
            lock (deviceDataLock)
            {
                chamberOperatingInfo.TryGetValue(chamberIndex, out ChamberOperatingInfo info);
                return info;
                
            }
        }

        /// <summary>
        /// The cache is read-only, so starting, stopping and setting values all throw
        /// NotSupportedException.
        /// </summary>
        public bool IsChamberStarted(int index)
        {
            throw new System.NotSupportedException();
        }

        public bool IsChamberStopped(int index)
        {
            throw new System.NotSupportedException();
        }

        public void SetControlledValue(int chamberIndex, int profileIndex, double value)
        {
            throw new System.NotSupportedException();
        }

        public void StartChamber(int index)
        {
            throw new System.NotSupportedException();
        }

        public void StopChamber(int index)
        {
            throw new System.NotSupportedException();
        }

        public void Dispose()
        {
            // keepRunning starts out true, so disposing before Startup still calls Shutdown, and
            // the null-conditional Join covers the missing thread.
            if (keepRunning)
            {
                Shutdown();
            }
        }

        /// <summary>
        /// Writes the current gateway and chambers to a SimpatiMock, then loads it back. Every
        /// chamber gets Manual/On operating info instead of the cached values.
        /// </summary>
        private void StoreSimpatiMock()
        {
            SimpatiMock.SimpatiMock mockData = new SimpatiMock.SimpatiMock();
            mockData.Gateway = gateway;
            mockData.Chambers = GetChambers();
            mockData.OperatingInfos = new Dictionary<int, ChamberOperatingInfo>();
            foreach (var chamber in mockData.Chambers)
            {
                mockData.OperatingInfos[chamber.Index] = new ChamberOperatingInfo { OperatingMode = ChamberOperationModes.Manual, OperatingState = ChamberOperationStates.On };
            }

            mockData.Store();

            SimpatiMock.SimpatiMock.Load();
        }
    }
}
