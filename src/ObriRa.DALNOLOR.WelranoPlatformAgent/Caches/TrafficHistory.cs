/*
 * Remembers, per chamber index, the last chamber object, telemetry data set and mode and state
 * seen, which indices were registered, and the last gateway used. Getters return null for an index
 * never set, and setters overwrite. Clear empties every map and the gateway together.
 */
using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Caches
{
	internal class TrafficHistory
	{
		private Dictionary<int, Chamber> lastChambers = new Dictionary<int, Chamber>();  // device index, lastChamber
		private HashSet<int> registeredChambers = new HashSet<int>();
		private Dictionary<int, TelemetryDataSet> lastTelemetryData = new Dictionary<int, TelemetryDataSet>();
		private Dictionary<int, ModeAndState> lastModeAndState = new Dictionary<int, ModeAndState>();

		public void Clear()
		{
			lastChambers.Clear();
			registeredChambers.Clear();
			lastTelemetryData.Clear();
			lastModeAndState.Clear();
			LastUsedGateway = null;
		}

		/// <summary>
		/// Reading an unknown index gives null instead of throwing, and writing adds or replaces.
		/// </summary>
		public Chamber this[int chamberIndex]
		{
			get
			{
				if(lastChambers.ContainsKey(chamberIndex))
				{
					return lastChambers[chamberIndex];
				}
				return null;
			}
			set
			{
				lastChambers[chamberIndex] = value;
			}
		}

		public bool IsChamberRegistered(int index)
		{
			return registeredChambers.Contains(index);
		}

		/// <summary>
		/// Registering an index twice has no extra effect. Only Clear removes registrations.
		/// </summary>
		public void SetChamberRegistered(int index)
		{
			registeredChambers.Add(index);
		}

		internal void SetLastTelemetryData(int chamberIndex, TelemetryDataSet telemetryData)
		{
			lastTelemetryData[chamberIndex] = telemetryData;
		}

		internal TelemetryDataSet GetLastTelemetryData(int chamberIndex)
		{
			if (lastTelemetryData.ContainsKey(chamberIndex))
			{
				return lastTelemetryData[chamberIndex];
			}
			return null;
		}

		internal void SetLastModeAndState(int chamberIndex, ModeAndState modeAndState)
		{
			lastModeAndState[chamberIndex] = modeAndState;
		}

		internal ModeAndState GetLastModeAndState(int chamberIndex)
		{
			if (lastModeAndState.ContainsKey(chamberIndex))
			{
				return lastModeAndState[chamberIndex];
			}
			return null;
		}

		public Gateway LastUsedGateway { get; set; }
	}
}
