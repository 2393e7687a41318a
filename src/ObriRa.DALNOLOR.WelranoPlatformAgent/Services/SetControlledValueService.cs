/*
 * Sets one named controlled value on a chamber through the device controller. OnExecute accepts
 * only ControlledValueServiceExecutionArgs and then hands its three values to SetControlledValue.
 * That method turns the name into a profile index by searching the chamber's profiles, logs the
 * command, and sends the chamber index, profile index and value to the device controller. An
 * unknown name throws before anything is logged or sent.
 */
using System;
using System.Linq;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.Profiles;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Services
{
    internal class SetControlledValueService : Service
    {
        /// <summary>
        /// Carries the target chamber, the profile name to match and the value to write; all three
        /// are settable after construction.
        /// </summary>
        internal class ControlledValueServiceExecutionArgs : ServiceExecutionArgs
        {
            public Chamber Chamber { get; set; }
            public string ControlledValueName { get; set; }
            public double SetValue { get; set; }

            public ControlledValueServiceExecutionArgs(Chamber chamber, string controlledValueName, double setValue)
            {
                Chamber = chamber;
                ControlledValueName = controlledValueName;
                SetValue = setValue;
            }
        }

        public SetControlledValueService(
            ServiceContainer serviceContainer,
            Utils.Logging.Logger logger,
            Incidents.ActiveIncidents activeIncidents,
            Connectors.AgentToDevices.IDeviceController deviceController,
            Connectors.AgentToCloud.IAgentToCloudConnector cloudConnector)
            : base(serviceContainer, logger, activeIncidents, deviceController, cloudConnector)
        {
        }

        protected override void OnExecute(ServiceExecutionArgs args)
        {
            // The type pattern is false for null as well as for other argument types, so both
            // cases end in the ArgumentException.
            if (!(args is ControlledValueServiceExecutionArgs controlledValueServiceExecutionArgs))
            {
                throw new ArgumentException($"Parameter must be of type {typeof(ControlledValueServiceExecutionArgs)}", nameof(args));
            }
            SetControlledValue(controlledValueServiceExecutionArgs.Chamber, controlledValueServiceExecutionArgs.ControlledValueName, controlledValueServiceExecutionArgs.SetValue);
        }

        private void SetControlledValue(Chamber chamber, string controlledValueName, double setValue)
        {
            // The lookup comes first, so a missing profile aborts the call before the log entry
            // and the device write.
            int profileIndex = GetProfileIndex(chamber, controlledValueName);
            LogCommand($"Setting controlled value {controlledValueName} to {setValue} for chamber {chamber.SerialNumber}.");
            deviceController.SetControlledValue(chamber.Index, profileIndex, setValue);
        }

        private int GetProfileIndex(Chamber chamber, string controlledValueName)
        {
            // string.Equals here is ordinal and case-sensitive, so "Temperature" does not match a
            // profile named "temperature"; if several profiles share a name, Find returns the
            // first.
            Profile profile = chamber.Profiles.Find(prof => prof.Name.Equals(controlledValueName));
            if (profile == null)
            {
                throw new Exception($"Profile / controlled value {controlledValueName} does not exist for chamber {chamber.SerialNumber}.");
            }
            // The device controller gets the profile's own Index, not its position in the Profiles
            // list.
            return profile.Index;
        }
    }
}
