/*
 * Holds plugin action support types: a macro action limited to mode names, a case-insensitive
 * keyed parameter collection, two queues that hand pending work to a background task, and event
 * data for client application changes. Each queue starts its background task on demand when
 * something is enqueued, and signals it after each add; items leave only through TryDequeue. The
 * command queue keeps every item in arrival order. The adjustment queue merges repeated
 * adjustments for the same action and parameters by summing their diffs, and drops items whose sum
 * has reached zero. Stop on either queue discards pending items before stopping the task.
 */
namespace Zalbevan
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;

	public abstract class PluginMacroAction : PluginActionParameter
	{
		public String[] ModeNames { get; }

		/// <summary>
		/// A null or empty ModeNames means the action applies in every mode; otherwise the given
		/// name must match one entry through EqualsNoCase.
		/// </summary>
		public Boolean HasMode(String modeName)
			=> this.ModeNames == null || this.ModeNames.Length == 0
				|| Array.FindIndex(this.ModeNames, n => n.EqualsNoCase(modeName)) >= 0;

		public PluginMacroAction(String name, String displayName, String groupName, String superGroupName, ZalbevanOperatingSystem supportedOs, String[] modeNames)
			: base(name, displayName, groupName, superGroupName, supportedOs) => this.ModeNames = modeNames;
	}

	public class PluginActionParameters : PluginActionParametersT<PluginActionParameter>
	{
	}

	public class PluginActionParametersT<T> where T : PluginActionParameter
	{
		/// <summary>
		/// Keys compare with OrdinalIgnoreCase, so "Volume" and "volume" address the same entry.
		/// </summary>
		private Dictionary<String, T> _parameters { get; } = new Dictionary<String, T>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Checking Exists before the indexer makes an unknown, null or empty value return
		/// default(T), which is null for these reference types, instead of throwing
		/// KeyNotFoundException.
		/// </summary>
		public T GetParameter(String value)
			=> String.IsNullOrEmpty(value) || !this.Exists(value) ? default(T) : this._parameters[value];

		public IEnumerable<T> GetParameters() => this._parameters.Values;

		public void Clear() => this._parameters.Clear();

		public Boolean Exists(String value) => this._parameters.ContainsKey(value);

		/// <summary>
		/// Entries are keyed by the parameter's Value, so adding a second parameter with the same
		/// Value, in any letter case, replaces the first instead of throwing.
		/// </summary>
		public void Add(T a) => this._parameters[a.Value] = a;

		public Boolean Remove(String value) => this._parameters.Remove(value);
	}

	public sealed class PluginCommandQueue : IDisposable
	{
		private class QueueItem
		{
			public ActionString ActionString { get; }
			public ActionEditorActionParameters ActionParameters { get; set; }

			public QueueItem(ActionString actionString, ActionEditorActionParameters actionParameters)
			{
				this.ActionString = actionString;
				this.ActionParameters = actionParameters;
			}
		}

		private readonly String _pluginName;
		private readonly BackgroundTask _backgroundTask;

		/// <summary>
		/// ConcurrentQueue lets Enqueue and TryDequeue run on different threads without an explicit
		/// lock.
		/// </summary>
		private readonly ConcurrentQueue<QueueItem> _queue = new ConcurrentQueue<QueueItem>();

		public PluginCommandQueue(String pluginName, Action action)
		{
			this._pluginName = pluginName;
			this._backgroundTask = new BackgroundTask(action, $"PluginCommandQueue_{this._pluginName}");
		}

		public void Dispose() => this._backgroundTask.Dispose();

		/// <summary>
		/// Pending items are drained first, so commands queued before Stop are not run once a later
		/// Enqueue restarts the task.
		/// </summary>
		public void Stop()
		{
			while (this._queue.TryDequeue(out _))
			{
			}

			this._backgroundTask.Stop();
		}

		public void Enqueue(ActionString actionString, ActionEditorActionParameters actionParameters)
		{
			// A null action string is ignored entirely: the task is neither started nor signalled.
			if (actionString == null)
			{
				return;
			}

			// The background task starts on the first enqueue, and starts again after Stop.
			if (!this._backgroundTask.IsRunning)
			{
				this._backgroundTask.Start();
			}

			Tracer.Verbose($"ADD '{actionString}' {actionParameters?.Count}");

			var queueItem = new QueueItem(actionString, actionParameters);
			this._queue.Enqueue(queueItem);
			// The signal comes after the item is queued, so a woken task can find it.
			this._backgroundTask.Signal();
		}

		public Boolean TryDequeue(out ActionString actionString, out ActionEditorActionParameters actionParameters)
		{
			if (this._queue.TryDequeue(out var queueItem))
			{
				actionString = queueItem.ActionString;
				actionParameters = queueItem.ActionParameters;
				Tracer.Verbose($"GET '{actionString}' {actionParameters?.Count}");
				return true;
			}

			actionString = null;
			actionParameters = null;
			return false;
		}

		/// <summary>
		/// The item is removed from the queue whatever its parameters are; this overload returns
		/// true only when that item had no parameters.
		/// </summary>
		public Boolean TryDequeue(out ActionString actionString)
			=> this.TryDequeue(out actionString, out var actionParameters) && (actionParameters == null);
	}

	public sealed class PluginAdjustmentQueue : IDisposable
	{
		private class QueueItem
		{
			public ActionString ActionString { get; }
			public ActionEditorActionParameters ActionParameters { get; set; }
			public Int32 Diff { get; set; }

			public QueueItem(ActionString actionString, ActionEditorActionParameters actionParameters, Int32 diff)
			{
				this.ActionString = actionString;
				this.ActionParameters = actionParameters;
				this.Diff = diff;
			}

			/// <summary>
			/// A match needs equal action strings and non-null, equal parameters on this item, so
			/// items queued with null parameters never match and each such call adds its own entry.
			/// </summary>
			public Boolean Equals(ActionString actionString, ActionEditorActionParameters actionParameters)
				=> this.ActionString.Equals(actionString) && this.ActionParameters?.Equals(actionParameters) == true;
		}

		private readonly String _pluginName;
		private readonly BackgroundTask _backgroundTask;

		/// <summary>
		/// A List under a lock is used because EnqueueOrUpdate must search and modify items already
		/// queued.
		/// </summary>
		private readonly List<QueueItem> _queue = new List<QueueItem>();

		public PluginAdjustmentQueue(String pluginName, Action action)
		{
			this._pluginName = pluginName;
			this._backgroundTask = new BackgroundTask(action, $"PluginAdjustmentQueue_{this._pluginName}");
		}

		public void Dispose() => this._backgroundTask.Dispose();

		public void Stop()
		{
			lock (this._queue)
			{
				this._queue.Clear();
			}

			this._backgroundTask.Stop();
		}

		public void EnqueueOrUpdate(ActionString actionString, ActionEditorActionParameters actionParameters, Int32 diff)
		{
			// A zero diff carries no adjustment, so it is dropped before the task is started.
			if (actionString == null || diff == 0)
			{
				return;
			}

			if (!this._backgroundTask.IsRunning)
			{
				this._backgroundTask.Start();
			}

			try
			{
				lock (this._queue)
				{
					// Searching from newest to oldest, a pending +3 followed by a call with -1
					// becomes +2; a call with -3 leaves 0, which TryDequeue later discards.
					for (var i = this._queue.Count - 1; i >= 0; --i)
					{
						if (this._queue[i].Equals(actionString, actionParameters))
						{
							Tracer.Verbose($"INC '{actionString}' {actionParameters?.Count} {diff}");
							this._queue[i].Diff += diff;
							return;
						}
					}

					Tracer.Verbose($"ADD '{actionString}' {actionParameters?.Count} {diff}");
					var queueItem = new QueueItem(actionString, actionParameters, diff);
					this._queue.Add(queueItem);
				}
			}
			finally
			{
				// Signalling in finally covers both the merge path, which returns from inside the
				// lock, and the add path.
				this._backgroundTask.Signal();
			}
		}

		public Boolean TryDequeue(out ActionString actionString, out ActionEditorActionParameters actionParameters, out Int32 diff)
		{
			lock (this._queue)
			{
				// Loops so that items whose diffs cancelled out to zero are removed and skipped
				// rather than returned.
				while (true)
				{
					if (this._queue.Count == 0)
					{
						actionString = null;
						actionParameters = null;
						diff = 0;
						return false;
					}

					// Taking index 0 keeps first-in, first-out order; a merged item keeps its
					// original position.
					var item = this._queue[0];
					this._queue.RemoveAt(0);

					if (item.Diff == 0)
					{
						Tracer.Verbose($"DEL '{item.ActionString}' {item.ActionParameters?.Count} {item.Diff}");
						continue;
					}

					Tracer.Verbose($"GET '{item.ActionString}' {item.ActionParameters?.Count} {item.Diff}");

					actionString = item.ActionString;
					actionParameters = item.ActionParameters;
					diff = item.Diff;
					return true;
				}
			}
		}

		/// <summary>
		/// As with the command queue, the item is removed even when it had parameters; true is
		/// returned only for parameterless items.
		/// </summary>
		public Boolean TryDequeue(out ActionString actionString, out Int32 diff)
			=> this.TryDequeue(out actionString, out var actionParameters, out diff) &&
				(actionParameters == null);
	}

	public class ClientApplicationChangedEventArgs : EventArgs
	{
		public ClientApplication ClientApplication { get; }
		public Boolean ApplicationRunning { get; }
		public Boolean ApplicationActive { get; }
		public Int32 ProcessId { get; }
		public String ProcessName { get; }

		public ClientApplicationChangedEventArgs(ClientApplication clientApplication, Boolean applicationRunning, Boolean applicationActive, Int32 processId, String processName)
		{
			this.ClientApplication = clientApplication;
			this.ApplicationRunning = applicationRunning;
			this.ApplicationActive = applicationActive;
			this.ProcessId = processId;
			this.ProcessName = processName;
		}
	}
}
