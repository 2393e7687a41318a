/*
 * Holds outgoing device messages in a lock-guarded first-in, first-out list that survives
 * restarts. The constructor restores the saved list, a one-minute timer then persists snapshots,
 * and Dispose stops the timer and persists once more. Enqueue, Dequeue, Remove, Peek and Count all
 * take the same lock. When the queue grows past 100 messages, an incident is raised in
 * ActiveIncidents. The incident is withdrawn when the count falls back to 100.
 */
using Microsoft.Azure.Devices.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Timers;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Health;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents.Warnings;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.IO;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.MessageQueuing
{
	internal class MessageQueue : IEnumerable<Message>, IDisposable, IHealthStatusProvider
	{
		private const string LoggingModule = "PriorityMessageQueue";
		/// <summary>
		/// The incident is raised on reaching exactly this count and cleared on dropping to exactly
		/// one below it. Each crossing of the boundary therefore logs once, not on every message.
		/// </summary>
		private const int LogHighMessageQueueThreshold = 101;

		private List<Message> list = new List<Message>();
		private object listLock = new object();
		private Timer persistTimer = new Timer(1000 * 60);

		private readonly ISerializer<ISignable> serializer;
		private readonly Logger logger;
		private readonly ActiveIncidents activeIncidents;
		private int? lastPersistedMessageCount;
		private bool disposedValue;

		internal MessageQueue(ISerializer<ISignable> messageQueueSerializer, Logger logger, ActiveIncidents activeIncidents)
		{
			this.logger = logger;
			this.activeIncidents = activeIncidents;
			this.serializer = messageQueueSerializer;
			this.persistTimer.Elapsed += PersistTimer_Elapsed;

			// A failed restore is logged, and the queue keeps whatever was loaded before the
			// failure. The finally block starts the timer either way.
			try
			{
				Restore();
			}
			catch (Exception e)
			{
				logger.Log(LoggingModule, e, null);
			}
			finally
			{
				this.persistTimer.Start();
			}
		}

		internal void Enqueue(Message message)
		{
			lock (listLock)
			{
				list.Add(message);
                if (list.Count == LogHighMessageQueueThreshold)
                {
					activeIncidents.AddIncidentAndLog(new MessageQueueIsHighException());
                }
			}
		}

		internal Message Dequeue()
		{
			Message message;
			lock (listLock)
			{
				if (list.Count == 0) return null;

				message = list[0];
				list.RemoveAt(0);
				RemoveMessageQueueWarningIfBelowThreshold();
			}
			return message;
		}

		internal void Remove(Message message)
		{
			lock(listLock)
			{
				list.Remove(message);
				RemoveMessageQueueWarningIfBelowThreshold();
			}
		}

		private void RemoveMessageQueueWarningIfBelowThreshold()
		{
			if (list.Count == LogHighMessageQueueThreshold - 1)
			{
				activeIncidents.RemoveIncidentAndLog(new MessageQueueIsHighException().Key);
			}
		}

		internal Message Peek()
		{
			lock (listLock)
			{
				if (list.Count == 0) return null;

				return list[0];
			}
		}

		internal int Count
		{
			get
			{
				lock (listLock)
				{
					return list.Count;
				}
			}
		}

		internal List<Message> CurrentList
		{
			get
			{
				lock (listLock)
				{
					return this.ToList();
				}
			}
		}

		/// <summary>
		/// Writes a snapshot taken under the lock, so enqueuing is not blocked while the file is
		/// written. An empty queue clears the file instead of writing an empty list. Another empty
		/// snapshot after an empty write is skipped. lastPersistedMessageCount starts as null, so
		/// the first call always writes or clears.
		/// </summary>
		internal void Persist()
		{
			var snapshot = CurrentList;
			if (lastPersistedMessageCount != null && lastPersistedMessageCount == 0 &&
				snapshot.Count == 0)
			{
				return;
			}

			logger.Log(LoggingModule, LogLevel.Debug, $"Persisting the message queue with {snapshot.Count} messages.");

			if (snapshot.Count == 0)
				serializer.Clear();
			else
				serializer.Serialize(new SerializableMessageList(snapshot));

			lastPersistedMessageCount = snapshot.Count;
		}

		/// <summary>
		/// Appends the loaded messages to the list without clearing it, rebuilding each Message
		/// from its stored body and properties. The signature check runs only for a
		/// SecureBinarySerializer, and a mismatch throws before any message is added. A restored
		/// count of at least 101 raises the high-queue incident, because Enqueue raises it only at
		/// exactly 101.
		/// </summary>
		internal void Restore()
		{
			if (serializer.Deserialize() is SerializableMessageList messageList)
			{
				if (serializer is SecureBinarySerializer)
					ThrowIfSignatureViolated(messageList);

				foreach (var serializableMessage in messageList.SerializableMessages)
				{
					var message = new Message(MessageUtils.MessageEncoding.GetBytes(serializableMessage.Body));
					foreach (var prop in serializableMessage.Properties)
					{
						message.Properties[prop.Key] = prop.Value;
					}
					list.Add(message);
				}

                if (list.Count >= LogHighMessageQueueThreshold)
                {
                    activeIncidents.AddIncidentAndLog(new MessageQueueIsHighException());
                }
			}

			logger.Log(LoggingModule, LogLevel.Debug, $"Restored the message queue with {list.Count} messages.");
		}

		/// <summary>
		/// Reads the stored hash before SetHash overwrites it. A recomputed hash of zero also
		/// counts as a mismatch.
		/// </summary>
		private void ThrowIfSignatureViolated(SerializableMessageList deserialized)
		{
			int originalHash = deserialized.Hash;
			deserialized.SetHash();
			int newHash = deserialized.Hash;
			if (newHash == 0 || newHash != originalHash)
			{
				throw new SecurityException("The signature of the message queue file does not match the contents of the file. " +
					"The file was possibly manipulated and will not be restored!");
			}
		}

		private void PersistTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			TryPersist();
		}

		private void TryPersist()
		{
			try
			{
				Persist();
			}
			catch(Exception e)
			{
				logger.Log(LoggingModule, e, null);
			}
		}

		#region IEnumerable
		public IEnumerator<Message> GetEnumerator()
		{
			return list.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region IDisposable
		/// <summary>
		/// Stops the timer before the final persist, so no further tick starts a persist during
		/// disposal. disposedValue makes the whole block run once.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					persistTimer.Stop();
					TryPersist();
					persistTimer.Dispose();
				}

				disposedValue = true;
			}
		}

		// IDisposable
		public void Dispose()
		{
			Dispose(true);
		}
		#endregion

		public HealthStatusIndicator StatusIndicator => new HealthStatusIndicator("Message Queue Size", Count);
	}
}
