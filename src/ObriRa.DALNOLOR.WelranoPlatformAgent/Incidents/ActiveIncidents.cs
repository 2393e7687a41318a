/*
 * Tracks the agent's active incidents in a dictionary keyed by AgentIncidentKey, and logs when an
 * incident first arrives, when it goes, and as a daily reminder while it stays. Callers either add
 * and remove single incidents or call Update with the current list for one incident code. Every
 * change to the dictionary happens under dictionaryLock. RemoveAll and Update call the public
 * methods while already holding that lock, which C# lock allows on the same thread.
 */
using System.Collections.Generic;
using System.Linq;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents.Exceptions;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents
{
    public class ActiveIncidents
    {
        private readonly IDateTimeProvider dateTimeProvider;
        private readonly Logger logger;
        /// <summary>
        /// Lookups use AgentIncidentKey equality, so keys with the same code and parameter share
        /// one entry.
        /// </summary>
        public Dictionary<AgentIncidentKey, IAgentIncident> Incidents { get; } = new Dictionary<AgentIncidentKey, IAgentIncident>();
        private object dictionaryLock = new object();

        public ActiveIncidents(IDateTimeProvider dateTimeProvider, Logger logger)
        {
            this.dateTimeProvider = dateTimeProvider;
            this.logger = logger;
        }
        /// <summary>
        /// A duplicate key never replaces the stored incident; it can only trigger a reminder,
        /// which is stamped on the stored instance. Logging runs after the lock is released, using
        /// flags captured inside it.
        /// </summary>
        public void AddIncidentAndLog(IAgentIncident incident)
        {
            if (incident == null)
            {
                return;
            }

            bool added = false;
            bool logReminder = false;
            lock (dictionaryLock)
            {
                if (!Incidents.ContainsKey(incident.Key))
                {
                    Incidents[incident.Key] = incident;
                    added = true;
                }
                else
                {
                    if (IsLogReminder(incident.Key))
                    {
                        logReminder = true;
                        //we log and then record the last notified time
                        Incidents[incident.Key].LastTimeLoggedUtc = dateTimeProvider.UtcNow;
                    }
                }
            }
            LogAddedIncident(incident, added, logReminder);
        }

        private void LogAddedIncident(IAgentIncident incident, bool added, bool logReminder)
        {
            if (added)
            {
                LogFirstOccurrence(incident);
            }
            else
            {
                if (logReminder)
                {
                    logger.Log("Main", LogLevel.Error, incident.Text, $"Incident {incident.Key} still active");
                }
            }
        }

        private void LogFirstOccurrence(IAgentIncident incident)
        {
            var messageTo2ndLogger = $"Incident {incident.Key} has come";

            // AgentException incidents log at error level with a stack trace; any other incident
            // logs at info level.
            if (incident is AgentException ae)
            {
                logger.Log("Main", LogLevel.Error, incident.Text, messageTo2ndLogger);
                LogStackTrace(ae);
            }
            else
            {
                logger.Log("Main", LogLevel.Info, incident.Text, messageTo2ndLogger);
            }
        }

        private void LogStackTrace(AgentException agentException)
        {
            // Logs the wrapped exception when there is one, so the stack trace shows the
            // underlying failure.
            if (agentException.InnerException != null)
            {
                logger.Log("Main", agentException.InnerException, null);
            }
            else
            {
                logger.Log("Main", agentException, null);
            }
        }

        /// <summary>
        /// Logging the first occurrence does not set LastTimeLoggedUtc, so the first reminder
        /// counts from OccurrenceTimeUtc. Example: an incident that occurred at 10:00 on day 1 and
        /// is re-added at 10:00 on day 2 gives false, because the check is strict; at 10:01 it
        /// gives true and is stamped 10:01, so the next reminder needs a time after 10:01 on day 3.
        /// </summary>
        internal bool IsLogReminder(AgentIncidentKey key)
        {
            if (Incidents.TryGetValue(key, out IAgentIncident existingIncident))
            {
                if (existingIncident.LastTimeLoggedUtc.HasValue)
                {
                    return dateTimeProvider.UtcNow > existingIncident.LastTimeLoggedUtc.Value.AddDays(1);
                }
                else
                {
                    return dateTimeProvider.UtcNow > existingIncident.OccurrenceTimeUtc.AddDays(1);
                }
            }
            else
            {
                return false;
            }
        }

        public void RemoveIncidentAndLog(AgentIncidentKey key)
        {
            if (key == null)
            {
                return;
            }

            // Only a key that was actually stored produces the "has gone" log, so removing an
            // unknown key logs nothing.
            if (RemoveIfContained(key))
            {
                logger.Log("Main", LogLevel.Info, $"Incident {key} has gone", null);
            }
        }

        private bool RemoveIfContained(AgentIncidentKey key)
        {
            //remove if present
            lock (dictionaryLock)
            {
                if (Incidents.ContainsKey(key))
                {
                    Incidents.Remove(key);
                    return true;
                }
            }

            return false;
        }

        public void RemoveAll(AgentIncidentLevel ofLevel)
        {
            lock (dictionaryLock)
            {
                // ToList copies the matches first, because removing from a Dictionary while
                // enumerating it throws. Unlike the overload that takes a code, this one logs
                // nothing.
                Incidents.Where(entry => entry.Value.Level == ofLevel).ToList().ForEach(entry =>
                {
                    Incidents.Remove(entry.Key);
                });
            }
        }

        public void RemoveAll(AgentIncidentCode ofCode)
        {
            lock (dictionaryLock)
            {
                // Each removal goes through RemoveIncidentAndLog and is logged. The ToList copy
                // lets the dictionary change during the loop.
                Incidents.Where(entry => entry.Value.Key.IncidentCode == ofCode).ToList().ForEach(entry =>
                {
                    RemoveIncidentAndLog(entry.Key);
                });
            }
        }

        /// <summary>
        /// Treats addedIncidents as the full current set for one code. Stored keys of that code
        /// that are not in the list are removed and logged. Every listed incident is then added, so
        /// ones already stored only produce reminders.
        /// </summary>
        public void Update(AgentIncidentCode code, List<IAgentIncident> addedIncidents)
        {
            lock (dictionaryLock)
            {
                var shouldRemove = Incidents.Keys
                    .Where(key => key.IncidentCode == code).ToList();

                foreach (var addedIncident in addedIncidents)
                {
                    shouldRemove.Remove(addedIncident.Key);
                }

                foreach (var removeKey in shouldRemove)
                {
                    RemoveIncidentAndLog(removeKey);
                }

                foreach (var incident in addedIncidents)
                {
                    AddIncidentAndLog(incident);
                }
            }
        }
    }
}
