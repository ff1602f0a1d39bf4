/*
 * Polls the system process list once a second and raises an event when a process appears or
 * disappears between polls. It keeps a map of known processes keyed by id and compares each new
 * snapshot against it. Start clears the map, then takes a silent first snapshot so that processes
 * already running raise no events, and only then starts the queue and the timer. Every poll and
 * lookup runs under a lock on the map. Events go to a BackgroundQueue, which later hands each item
 * to SendEvent.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Timers;

    // This class is not using WMI (Windows Management Instrumentation) on purpose, because it takes significant CPU time,
    // which lead to UI freezes of our device manager application.

    public sealed class Win32ProcessWatcher : IDisposable
    {
        /// <summary>
        /// Pairs a process with whether it appeared or vanished, and SendEvent uses IsStarted to
        /// choose which event to raise.
        /// </summary>
        private class ProcessWatcherQueueItem
        {
            public bool IsStarted { get; }

            public Win32Process Process { get; }

            public ProcessWatcherQueueItem(Win32Process process, Boolean isStarted)
            {
                this.Process = process;
                this.IsStarted = isStarted;
            }
        }

        private readonly System.Timers.Timer _timer;
        private readonly BackgroundQueue<ProcessWatcherQueueItem> _sender;

        public event EventHandler<Win32ProcessWatcherEventArgs> ProcessStarted;
        public event EventHandler<Win32ProcessWatcherEventArgs> ProcessExited;

        /// <summary>
        /// Holds the known processes by id and also serves as the lock object guarding this map and
        /// both id lists below.
        /// </summary>
        private readonly Dictionary<Int32, Win32Process> _processes = new Dictionary<Int32, Win32Process>();
        /// <summary>
        /// Scratch list that is refilled on each poll with the ids seen in the latest snapshot.
        /// </summary>
        private readonly List<Int32> _processIds = new List<Int32>();
        /// <summary>
        /// Exited ids are gathered here first, because removing entries from _processes while
        /// enumerating it would throw.
        /// </summary>
        private readonly List<Int32> _processIdsToRemove = new List<Int32>();

        public Win32ProcessWatcher()
        {
            this._timer = new System.Timers.Timer();
            this._timer.AutoReset = true;
            this._timer.Interval = 1000;   // ms
            // Elapsed can fire on a thread-pool thread, so overlapping ticks are serialized only
            // by the lock in UpdateProcessList.
            this._timer.Elapsed += (s, e) => { this.UpdateProcessList(false); };
            this._sender = new BackgroundQueue<ProcessWatcherQueueItem>(this.SendEvent, "ProcessWatcher");
        }

        public void Dispose()
        {
            this.Stop();
            GC.SuppressFinalize(this);
        }

        public void Start()
        {
            // Stopping first means a restart discards the old map, and the initial snapshot then
            // seeds it afresh.
            this.Stop();

            try
            {
                // Seeds the map without queuing events, so processes that were already running are
                // not reported as started.
                this.UpdateProcessList(initializeOnly: true);
                this._sender.Start();
                this._timer.Start();

                Tracer.Trace($"Process watcher started");
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, "Error starting process watcher");
            }
        }

        public void Stop()
        {
            try
            {
                this._sender.Stop();
                this._timer.Stop();

                lock (this._processes)
                {
                    this._processes.Clear();
                }

                Tracer.Trace($"Process watcher stopped");
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, "Error stopping process watcher");
            }
        }

        public Boolean TryGetProcess(Int32 processId, out Win32Process process)
        {
            lock (this._processes)
            {
                // An unknown id triggers an immediate poll, which may queue events before the
                // lookup. Monitor locks are re-entrant, so the nested lock taken inside
                // UpdateProcessList on this same thread does not deadlock.
                if (!this._processes.ContainsKey(processId))
                {
                    this.UpdateProcessList(false);
                }

                return this._processes.TryGetValue(processId, out process);
            }
        }

        private void UpdateProcessList(Boolean initializeOnly)
        {
            try
            {
                lock (this._processes)
                {
                    this._processIds.Clear();

                    Win32ApiHelpers.EnumerateProcesses(processEntry =>
                    {
                        var processId = (Int32)processEntry.th32ProcessID;
                        this._processIds.Add(processId);

                        // Only new ids are resolved, so a known id keeps the Win32Process object
                        // it was first stored with.
                        if (!this._processes.ContainsKey(processId))
                        {
                            // Try to get full path first
                            var fullPath = Win32ApiHelpers.TryGetFirstModule(processId, out Win32ApiHelpers.MODULEENTRY32 moduleEntry)
                                            ? moduleEntry.szExePath
                                            : null;

                            // The PROCESSENTRY32 struct does not contain the full path, but only the file name 
                            var process = new Win32Process(
                                                processId,
                                                (Int32)processEntry.th32ParentProcessID,
                                                fullPath ?? processEntry.szExeFile);

                            this._processes[processId] = process;

                            SendQueueItem(process, isStarted: true);
                        }

                        return true;
                    });

                    // The map was just cleared by Stop, so there is nothing that could have
                    // exited, and the exit check is skipped.
                    if (initializeOnly)
                    {
                        Tracer.Trace($"{this._processIds.Count} processes found");

                        return;
                    }

                    this._processIdsToRemove.Clear();

                    // For example, if the map holds 10, 20 and 30 and the snapshot saw 10 and 30,
                    // then 20 is marked for removal and an exited item is queued.
                    foreach (var process in this._processes)
                    {
                        if (!this._processIds.Contains(process.Key))
                        {
                            this._processIdsToRemove.Add(process.Key);
                            SendQueueItem(process.Value, isStarted: false);
                        }
                    }

                    foreach (var processId in this._processIdsToRemove)
                    {
                        this._processes.Remove(processId);
                    }
                }
            }
            catch (Win32Exception ex) when (ex.NativeErrorCode == 5 /* ERROR_ACCESS_DENIED */)
            {
                // An exception ends the poll midway, so any entries and events added before it
                // remain, and the next tick rescans.
                Tracer.Warning(ex, "Error updating process list: access denied");
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, "Error updating process list");
            }

            void SendQueueItem(Win32Process process, Boolean isStarted)
            {
                // Names are compared ignoring case, and the filter applies to both start and exit
                // events. Filtered processes are still tracked in the map, so TryGetProcess can
                // find them.
                if (initializeOnly
                    || String.IsNullOrEmpty(process.ProcessName)
                    || process.ProcessName.EqualsNoCase("svchost")
                    || process.ProcessName.EqualsNoCase("conhost")
                    || process.ProcessName.EqualsNoCase("dllhost"))
                {
                    return;
                }

                this._sender.Enqueue(new ProcessWatcherQueueItem(process, isStarted));
            }
        }

        /// <summary>
        /// Each event gets a new args object that wraps the same Win32Process instance that is
        /// stored in the map.
        /// </summary>
        private void SendEvent(ProcessWatcherQueueItem queueItem)
        {
            if (queueItem.IsStarted)
            {
                this.ProcessStarted?.Invoke(this, new Win32ProcessWatcherEventArgs(queueItem.Process));
            }
            else
            {
                this.ProcessExited?.Invoke(this, new Win32ProcessWatcherEventArgs(queueItem.Process));
            }
        }
    }
}
