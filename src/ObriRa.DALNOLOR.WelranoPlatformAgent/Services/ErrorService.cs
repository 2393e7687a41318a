/*
 * Compares a chamber's current error set with the errors cached for that chamber's index, sends
 * each difference to the cloud connector and persists the cache when anything changed. Errors the
 * cache has but the chamber no longer reports go out marked resolved and leave the cache. Errors
 * the chamber reports that the cache lacks go out marked unresolved and are added. Each pass runs
 * under one lock, so two passes cannot change the cache at once.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Caches;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Services
{
    internal class ErrorService : DeviceService
    {
        private readonly ErrorCache errorCache;
        /// <summary>
        /// Guards the whole check, send and persist sequence in TransmitErrorsForChamber.
        /// </summary>
        private readonly object serviceLock = new object();

        public ErrorService(ServiceContainer serviceContainer, Logger logger, ActiveIncidents activeIncidents,
            IDeviceController deviceController, IAgentToCloudConnector cloudConnector, ErrorCache errorCache) :
            base(serviceContainer, logger, activeIncidents, deviceController, cloudConnector)
        {
            this.errorCache = errorCache;
        }

        internal void ClearErrorCache()
        {
            errorCache.Clear();
        }

        protected override void Execute(Device device)
        {
            var chamber = ExpectDeviceToBeChamber(device);
            TransmitErrorsForChamber(chamber);
        }

        private void TransmitErrorsForChamber(Chamber chamber)
        {
            lock (serviceLock)
            {
                // Resolved errors are handled before new ones, and the cache is written to storage
                // only when at least one error was sent.
                var persist = GetCurrentErrorsAndSendChanges(chamber, chamber.Errors);
                if (persist)
                    errorCache.Persist();
            }
        }

        private bool GetCurrentErrorsAndSendChanges(Chamber chamber, HashSet<Error> currentErrors)
        {
            var resolvedErrorFound = DiscoverAndSendResolvedErrors(chamber, currentErrors);
            var newErrorFound = DiscoverAndSendNewErrors(chamber, currentErrors);

            // Both checks have already run by this point, so the result is true if either of them
            // sent anything.
            return resolvedErrorFound | newErrorFound;
        }

        private bool DiscoverAndSendResolvedErrors(Chamber chamber, HashSet<Error> currentErrors)
        {
            bool resolvedErrorFound = false;
            // Each error the cache returns as not included in the current set counts as resolved.
            // It is sent and then dropped from the cache, so it is reported only once.
            foreach (var error in errorCache.GetErrorsNotIncluded(chamber.Index, currentErrors))
            {
                error.Resolved = true;
                CompleteErrorAndSend(chamber, error);
                errorCache.Remove(chamber.Index, error.Id);
                resolvedErrorFound = true;
            }
            return resolvedErrorFound;
        }

        private bool DiscoverAndSendNewErrors(Chamber chamber, HashSet<Error> currentErrors)
        {
            bool newErrorFound = false;
            foreach (var error in currentErrors)
            {
                // The check is by Id per chamber index, so an error that is still present on later
                // passes is not sent again.
                if (!errorCache.Contains(chamber.Index, error.Id))
                {
                    error.Resolved = false;
                    CompleteErrorAndSend(chamber, error);
                    errorCache.Put(chamber.Index, error);
                    newErrorFound = true;
                }
            }
            return newErrorFound;
        }


        private void CompleteErrorAndSend(Chamber chamber, Error error)
        {
            // Uses LastInvokedAt when it is set, falling back to the current UTC time. Every error
            // sent in one pass therefore shares the same timestamp.
            error.TimestampUtc = LastInvokedAt ?? DateTime.UtcNow;
            cloudConnector.SendError(chamber, error);
            LastDataTransmittedAt = DateTime.UtcNow;
        }
    }
}
