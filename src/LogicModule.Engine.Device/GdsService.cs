using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LogicModule.Engine.Core;
using LogicModule.Engine.Core.Interfaces;
using LogicModule.GdsClient;
using LogicModule.ObjectModel;
using ILogger = LogicModule.Engine.Core.Interfaces.ILogger;

namespace LogicModule.Engine.Device
{
	/// <summary>
	/// A GdsService adapts the GDS client connection to the engine's GDS adapter interfaces
	/// and stores application values in batches.
	/// </summary>
	internal class GdsService : MarshalByRefObjectDisposableBase, IGdsAdapter, IGdsAdapterPersistence
	{
		/// <summary>
		/// Caches address-to-id lookups. It is guarded by its own lock and emptied by ClearCache.
		/// </summary>
		private readonly IDictionary<string, int> objectIds;
		private readonly int timeout;
		/// <summary>
		/// Maps each key to a (value, dirty) pair. A null value marks a delete, and Item2 true
		/// means the change has not been sent yet. Entries stay after flushing, with Item2 false,
		/// so GetAppValueAsync can keep answering from them.
		/// </summary>
		private readonly Dictionary<string, Tuple<string, bool>> pendingChanges = new Dictionary<string, Tuple<string, bool>>();
		private readonly Timer timer;

		private readonly IGdsClientProtocol gdsConnection;
		private readonly ILogger logger;
		private readonly IDictionary<string, List<Action<string, object>>> filterTable;
		/// <summary>
		/// True between AppDataResetBegin and AppDataResetEnd. During that time Flush sends
		/// nothing, and keys with no pending entry read as null.
		/// </summary>
		private bool isInAppDataReset;

		public GdsService(IGdsClientProtocol gdsConnection, ILogger logger, TimeSpan flushTimeout, int timeout)
		{
			if (gdsConnection == null)
			{
				throw new ArgumentNullException("gdsConnection");
			}

			if (logger == null)
			{
				throw new ArgumentNullException("logger");
			}

			this.gdsConnection = gdsConnection;
			this.logger = logger;
			this.timeout = timeout;

			filterTable = new Dictionary<string, List<Action<string, object>>>();
			objectIds = new Dictionary<string, int>();
			this.gdsConnection.ValueChanged += GdsConnectionOnValueChanged;
			this.gdsConnection.StateChanged += GdsConnectionOnStateChanged;

			// Runs Flush on a thread-pool thread once per flushTimeout, first after one period.
			// Because it can overlap with calls on other threads, every access to pendingChanges
			// is locked.
			timer = new Timer(delegate { Flush(); }, null, flushTimeout, flushTimeout);
		}

		/// <summary>
		/// Registers a callback function to be invoked when the value associated with the address changes.
		/// </summary>
		/// <param name="address">The address for the value to monitor.</param>
		/// <param name="callback">The callback to be invoked. The first argument is the address, the second is the value.</param>
		public void RegisterCallback(string address, Action<string, object> callback)
		{
			if (address == null)
			{
				throw new ArgumentNullException("address");
			}

			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}

			List<Action<string, object>> callbacks;
			if (!filterTable.TryGetValue(address, out callbacks))
			{
				callbacks = new List<Action<string, object>>();
				filterTable.Add(address, callbacks);
			}

			// Registering the same callback twice for one address keeps a single entry, so it is
			// invoked once per change.
			if (!callbacks.Contains(callback))
			{
				callbacks.Add(callback);
			}
		}

		/// <summary>
		/// Unregisters a callback function to be invoked when the value associated with the address changes.
		/// </summary>
		/// <param name="address">The address for the value to monitor.</param>
		/// <param name="callback">The callback to be invoked. The first argument is the address, the second is the value.</param>
		public void UnregisterCallback(string address, Action<string, object> callback)
		{
			if (address == null)
			{
				throw new ArgumentNullException("address");
			}

			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}

			List<Action<string, object>> callbacks;
			// The address entry is dropped with its last callback, so filterTable never holds
			// empty lists. Unregistering an unknown callback does nothing.
			if (filterTable.TryGetValue(address, out callbacks) && callbacks.Remove(callback) && callbacks.Count == 0)
			{
				filterTable.Remove(address);
			}
		}

		/// <summary>
		/// Allows for a fast way to get a datapoint value.
		/// </summary>
		/// <param name="address">The address.</param>
		/// <returns>A task to get the value associated with the <paramref name="address"/></returns>
		public Task<object> GetValueAsync(string address)
		{
			logger.LogDebug(null, string.Format(CultureInfo.InvariantCulture, Resources.GdsValueGet, address));
			int id = GetId(address);
			// GetId may block for up to timeout milliseconds, and it throws CommunicationException
			// when no id arrives.
			return gdsConnection.GetValueAsync(id);
		}

		/// <summary>
		/// Gets the device configuration value.
		/// </summary>
		/// <param name="key">The key for the config value to get.</param>
		/// <returns>The config from the server.</returns>
		public Task<string> GetDeviceConfigValueAsync(string key)
		{
			return gdsConnection.GetDeviceConfigValueAsync(key);
		}

		/// <summary>
		/// Batch gets device configuration values.
		/// </summary>
		/// <param name="keys">Keys for the config values to get.</param>
		/// <returns>The config according to keys from the server.</returns>
		public Task<IDictionary<string, string>> GetDeviceConfigValuesAsync(ICollection<string> keys)
		{
			return gdsConnection.GetDeviceConfigValuesAsync(keys);
		}

		/// <summary>
		/// Allows for a fast way to set a datapoint value.
		/// </summary>
		/// <param name="address">The address.</param>
		/// <param name="value">The value.</param>
		/// <returns>A task that represents when the set will be complete.</returns>
		public Task SetValueAsync(string address, object value)
		{
			logger.LogDebug(null, string.Format(CultureInfo.InvariantCulture, Resources.GdsValueSet, address, value));
			int id = GetId(address);
			return gdsConnection.SetValueAsync(id, value);
		}

		/// <summary>
		/// Sets the application value.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		public Task SetAppValueAsync(string key, string value)
		{
			lock (pendingChanges)
			{
				// The value is only held in memory and marked dirty until the next Flush. The
				// returned task is already complete before the server has the value.
				pendingChanges[key] = Tuple.Create(value, true);
			}
			return CompletedTask(true);
		}

		/// <summary>
		/// Gets the application value.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns>A task returning the value.</returns>
		public Task<string> GetAppValueAsync(string key)
		{
			Tuple<string, bool> result;

			bool found;
			lock (pendingChanges)
			{
				found = pendingChanges.TryGetValue(key, out result);
			}

			// If we are in the process of resetting the application data force the fetching to come from the pending changes
			if (found)
			{
				// A locally held entry answers without a server round trip, even after it has been
				// flushed. A pending delete answers null.
				return CompletedTask(result.Item1);
			}
			else if (!isInAppDataReset)
			{
				return gdsConnection.GetAppValueAsync(key);
			}
			else
			{
				// While a reset runs, the server is not asked, so unknown keys read as null.
				return CompletedTask((string)null);
			}
		}

		/// <summary>
		/// Deletes the application value.
		/// </summary>
		/// <param name="key">The key.</param>
		public Task DeleteAppValueAsync(string key)
		{
			lock (pendingChanges)
			{
				// A null value is the delete marker that Flush turns into DeleteAppValueAsync.
				pendingChanges[key] = Tuple.Create((string)null, true);
			}
			return CompletedTask(true);
		}

		public void ClearCache()
		{
			lock (objectIds)
			{
				objectIds.Clear();
			}
		}

		/// <summary>
		/// Sends a device-specific event
		/// </summary>
		/// <param name="message">The message to send.</param>
		public void SendApplicationEvent(object message)
		{
			gdsConnection.SendApplicationEvent(message);
		}

		/// <summary>
		/// Gets the id of a resource based on its address.
		/// </summary>
		/// <param name="address">The address of the resource.</param>
		/// <returns>The id of the resource.</returns>
		public int GetId(string address)
		{
			// The lock is released while waiting on the server. Concurrent lookups of one address
			// may therefore both query it.
			lock (objectIds)
			{
				int id;
				if (objectIds.TryGetValue(address, out id))
				{
					return id;
				}
			}

			bool gotId = false;
			Task<int> gettingId = gdsConnection.GetIdFromUrn(address);
			try
			{
				// Wait returns false on timeout. A faulted or cancelled lookup throws
				// AggregateException, which is swallowed, so both cases end in the
				// CommunicationException below.
				gotId = gettingId.Wait(timeout);
			}
			catch (AggregateException)
			{
			}

			if (gotId)
			{
				int id = gettingId.Result;
				lock (objectIds)
				{
					// Another thread may have cached an id in the meantime. Its entry is kept, but
					// this call returns the id it fetched itself.
					if (!objectIds.ContainsKey(address))
					{
						objectIds[address] = id;
					}
				}
				return id;
			}
			else
			{
				string message = string.Format(CultureInfo.InvariantCulture, Resources.ErrorGettingId, address);
				throw new CommunicationException(0, message);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "In dispose and timer we do not want an exception.")]
		internal void Flush()
		{
			// Nothing is sent during a reset. The reset also clears pendingChanges, so changes
			// made before it are dropped.
			if (isInAppDataReset)
			{
				return;
			}
			try
			{
				IDictionary<string, string> pending;
				lock (pendingChanges)
				{
					// Dirty entries are copied and marked clean under the lock, and the writes are
					// sent outside it. A change made during sending stays dirty for the next
					// Flush. For example, if "a" is being sent as "1" and is then set to "2", the
					// entry becomes ("2", true).
					pending = pendingChanges.Where(p => p.Value.Item2).ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Item1);

					foreach (KeyValuePair<string, string> kvp in pending)
					{
						pendingChanges[kvp.Key] = Tuple.Create(kvp.Value, false);
					}
				}

				foreach (KeyValuePair<string, string> pair in pending)
				{
					try
					{
						if (pair.Value == null)
						{
							// Each write blocks until the server answers. A failing key is logged
							// and the remaining keys are still sent.
							gdsConnection.DeleteAppValueAsync(pair.Key).Wait();
						}
						else
						{
							gdsConnection.SetAppValueAsync(pair.Key, pair.Value).Wait();
						}
					}
					catch (Exception e) when (e is GdsServerException || e is AggregateException)
					{
						logger.LogError(null, Resources.CannotSetAppValue, e.GetBaseException().Message);
						lock (pendingChanges)
						{
							// Flush the change again next time, unless it has been changed or cleared meanwhile.
							Tuple<string, bool> change;
							if (pendingChanges.TryGetValue(pair.Key, out change) && !change.Item2)
							{
								pendingChanges[pair.Key] = Tuple.Create(pair.Value, true);
							}
						}
					}
				}
				pending.Clear();
			}
			catch (Exception e)
			{
				// Catches everything so that neither the timer thread nor Dispose sees an
				// exception.
				logger.LogError(null, Resources.CannotSetAppValue, e.Message);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (timer != null)
			{
				// Stopped before the final Flush so that no further periodic flush starts.
				timer.Dispose();
			}

			gdsConnection.ValueChanged -= GdsConnectionOnValueChanged;
			gdsConnection.StateChanged -= GdsConnectionOnStateChanged;

			// Sends the changes still marked dirty.
			Flush();

			base.Dispose(disposing);
		}

		/// <summary>
		/// Returns a task that has already completed with the result.
		/// </summary>
		private static Task<T> CompletedTask<T>(T result)
		{
			var source = new TaskCompletionSource<T>();
			source.SetResult(result);
			return source.Task;
		}

		private void GdsConnectionOnValueChanged(object sender, ValueEventArgs valueEventArgs)
		{
			string id = valueEventArgs.Id;
			if (filterTable.ContainsKey(id))
			{
				// The list is copied so a callback can register or unregister callbacks for this
				// id without breaking the loop.
				foreach (Action<string, object> callback in filterTable[id].ToArray())
				{
					callback.Invoke(id, valueEventArgs.Value);
				}
			}
		}

		private void GdsConnectionOnStateChanged(object sender, StateChangeEventArgs stateChangeEventArgs)
		{
			switch (stateChangeEventArgs.State)
			{
				case StateChange.AppDataResetBegin:
					lock (pendingChanges)
					{
						isInAppDataReset = true;
						// Clearing and setting the flag under one lock means no value set before
						// the reset can be read back or flushed afterwards.
						pendingChanges.Clear();
					}
					break;

				case StateChange.AppDataResetEnd:
					// From here on, reads go to the server again and Flush resumes.
					isInAppDataReset = false;
					break;
			}
		}
	}
}
