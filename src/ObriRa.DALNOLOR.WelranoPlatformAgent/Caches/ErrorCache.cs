/*
 * Keeps the active errors of each device index in memory and saves them to, or loads them from, a
 * signed binary file. Put, Remove and Contains edit the dictionary inside Errors.
 * GetErrorsNotIncluded compares that dictionary with a fresh set to find errors that are gone.
 * Restore replaces Errors only when the stored hash matches one recomputed from the loaded
 * contents, and Persist writes the current Errors. Both log failures under "Main" instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Security;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.IO;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Json;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Caches
{
	internal class ErrorCache
	{
		internal SignableErrors Errors { get; private set; } = new SignableErrors(); // Chamber index, HashSet of ErrorCodes
		private readonly SecureBinarySerializer serializer;
		private readonly Logger logger;

		public ErrorCache(SecureBinarySerializer serializer, Logger logger)
		{
			this.serializer = serializer;
			this.logger = logger;
		}

		/// <summary>
		/// Creates the device's set on first use. Adding an error the set already holds, by Error's
		/// equality, leaves the set unchanged.
		/// </summary>
		public void Put(int deviceIndex, Error error)
		{
			if (!Errors.Value.ContainsKey(deviceIndex))
			{
				Errors.Value[deviceIndex] = new HashSet<Error>();
			}
			Errors.Value[deviceIndex].Add(error);
		}

		/// <summary>
		/// Removes every error of the device with that Id, then drops the device key once its set
		/// is empty, so a device without errors keeps no entry. An unknown device is ignored.
		/// </summary>
		public void Remove(int deviceIndex, int errorId)
		{
			if (Errors.Value.ContainsKey(deviceIndex))
			{
				Errors.Value[deviceIndex].RemoveWhere(err => err.Id == errorId);
				if (Errors.Value[deviceIndex].Count == 0)
					Errors.Value.Remove(deviceIndex);
			}
		}

		internal void Clear()
		{
			Errors.Value.Clear();
		}

		public bool Contains(int deviceIndex, int errorId)
		{
			return Errors.Value.ContainsKey(deviceIndex) && ContainsId(Errors.Value[deviceIndex], errorId);
		}

		/// <summary>
		/// Returns the stored errors of the device whose Id is absent from inErrors, comparing by
		/// Id only. Example: stored Ids 1 and 4 with incoming Id 4 give the error with Id 1. An
		/// unknown device gives an empty set.
		/// </summary>
		public IEnumerable<Error> GetErrorsNotIncluded(int deviceIndex, HashSet<Error> inErrors)
		{
			var outDatedErrors = new HashSet<Error>();
			if (!Errors.Value.ContainsKey(deviceIndex))
				return outDatedErrors;
			var errors = Errors.Value[deviceIndex];
			foreach (var errorInMemory in errors)
			{
				if (!ContainsId(inErrors, errorInMemory.Id))
				{
					outDatedErrors.Add(errorInMemory);
				}
			}
			return outDatedErrors;
		}

		private bool ContainsId(HashSet<Error> errors, int errorId)
		{
			foreach (var err in errors)
			{
				if (err.Id == errorId)
					return true;
			}
			return false;
		}

		// To read errors, from binary error cache file
		internal void Restore()
		{
			try
			{
				var restored = serializer.Deserialize() as SignableErrors;
				ThrowIfSignatureViolated(restored);
				Errors = restored;
			}
			catch (Exception e)
			{
				logger.Log("Main", e, null);
			}
		}

		/// <summary>
		/// Reads the stored hash before SetHash overwrites it. A recomputed hash of zero is
		/// rejected as well as a mismatch, and the exception leaves Errors unchanged.
		/// </summary>
		private void ThrowIfSignatureViolated(SignableErrors deserialized)
		{
			int originalHash = deserialized.Hash;
			deserialized.SetHash();
			int newHash = deserialized.Hash;
			if (newHash == 0 || newHash != originalHash)
			{
				throw new SecurityException("The signature of the error cache file does not match the contents of the file. " +
					"The file was possibly manipulated and will not be restored!");
			}
		}

		// To write errors, to binary error cache file
		internal void Persist()
		{
			try
			{
				serializer.Serialize(Errors);
			}
			catch (Exception e)
			{
				logger.Log("Main", e, null);
			}
		}
	}

	internal class ErrorCacheSerializer : SecureBinarySerializer
	{
		public ErrorCacheSerializer(ISerializedObjectFile<byte[]> file) : base(file)
		{
		}

		protected override ISignable CreateEmptyAsFallback()
		{
			return new SignableErrors();
		}

		protected override ISignable Deserialize(Newtonsoft.Json.Bson.BsonDataReader reader, Newtonsoft.Json.JsonSerializer serializer)
		{
			return serializer.Deserialize<SignableErrors>(reader);
		}
	}

	internal class SignableErrors : ISignable
	{
        // Chamber index, HashSet of ErrorCodes
		public Dictionary<int, HashSet<Error>> Value { get; set; } = new Dictionary<int, HashSet<Error>>();
		public int Hash { get; set; }

		/// <summary>
		/// Mixes keys and error hash codes as hash*23+value, starting at 17. An empty dictionary
		/// gives 17, and a single key 2 with no errors gives 17*23+2 = 393.
		/// </summary>
		public void SetHash()
		{
			int hash = 17;
			foreach (KeyValuePair<int, HashSet<Error>> entry in Value)
			{
				hash = hash * 23 + entry.Key;
				foreach (var errors in Value.Values)
				{
					foreach (var error in errors)
					{
						hash = hash * 23 + error.GetHashCode();
					}
				}
			}
			Hash = hash;
		}
	}
}
