using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Principal;

namespace Zalbevan
{
    using System.Threading;

    // Representing client application.
    // Constant process names are defined in the implementation of the class derived from ClientApplication.
    // Override IsProcessNameSupported method to detect process names dynamically (such as prefixed process names).
    // Helper properties (such as IsRunning, ApplicationProcessId, ApplicationProcessName) and
    // events (such as ApplicationStarted, ApplicationStopped, ApplicationActivated or ApplicationDeactivated)
    // may not be available or initialized before InitializeApplication method is called.
    public abstract class ClientApplication : IDisposable
    {
        private String[] _processNames;
        private INativeApi _nativeApi;
        private INativeMethods _nativeMethods;
        private INativeProcessEvents _nativeProcessEvents;
        private long _lastActiveTime;

        // A reference to the owner of the client application object.
        public Plugin Plugin { get; private set; }

        // Gets process names or bundle identifiers or UWA application families that represents the client application.
        public virtual String[] GetProcessOrBundleNames()
        {
            // Returns the array captured at load, which is null before InternalLoad has run.
            return _processNames;
        }

        // Gets display name of the client application. Plugin name is used if not overridden.
        public virtual String GetDisplayName()
        {
            // Plugin is assigned in InternalLoad, so this requires the object to be loaded.
            return this.Plugin.Name;
        }

        // Occurs when the client application is started.
        public event EventHandler<ClientApplicationChangedEventArgs> ApplicationStarted;

        // Occurs when the client application is stopped.
        public event EventHandler<ClientApplicationChangedEventArgs> ApplicationStopped;

        // Occurs when one of the multiple client application instance is started.
        public event EventHandler<ClientApplicationChangedEventArgs> ApplicationInstanceStarted;

        // Occurs when one of the multiple client application instance is stopped.
        public event EventHandler<ClientApplicationChangedEventArgs> ApplicationInstanceStopped;

        // Occurs when the client application is activated.
        public event EventHandler<ClientApplicationChangedEventArgs> ApplicationActivated;

        // Occurs when the client application is deactivated.
        public event EventHandler<ClientApplicationChangedEventArgs> ApplicationDeactivated;

        // Occurs when the client application instance is activated while another instance is already active.
        public event EventHandler<ClientApplicationChangedEventArgs> ApplicationInstanceActivated;

        /// <summary>
        /// -1 means no tracked process, and the name is then empty. IsRunning relies on this
        /// sentinel.
        /// </summary>
        private int _processId = -1;
        private String _processName = "";
        private Boolean _isProcessActive = false;
        private readonly Object _processActiveLockObject = new Object();

        // Creates a new instance of the client application class.
        public ClientApplication()
        {
        }


        // Initializes the client application class.
        private void InternalLoad(Plugin plugin, INativeApi nativeApi)
        {
            this.Plugin = plugin;
            // Names are captured once here. Windows uses process names and other platforms use
            // bundle identifiers, and all matching checks use this array.
            _processNames = Helpers.IsWindows() ? GetProcessNames() : GetBundleNames();

            _nativeApi = nativeApi;
            _nativeMethods = _nativeApi.GetNativeMethods();

            // If the foreground process belongs to the application, it starts out active.
            // Otherwise the first running supported process is tracked as inactive. If none is
            // found, the id stays -1 and IsRunning returns false.
            var activeProcessName = _nativeMethods.GetActiveProcessName();
            var isSupported = this.IsProcessNameSupported(activeProcessName);
            if (isSupported)
            {
                _isProcessActive = true;
                _processId = _nativeMethods.GetProcessId(activeProcessName);
                _processName = activeProcessName;
            }
            else
            {
                _isProcessActive = false;
                var runningProcessNames = _nativeMethods.GetRunningProcessNames();
                foreach (var processName in runningProcessNames)
                {
                    isSupported = this.IsProcessNameSupported(processName);
                    if (isSupported)
                    {
                        _processId = _nativeMethods.GetProcessId(processName);
                        _processName = processName;
                        break;
                    }
                }
            }

            // Handlers are attached only after the initial state and _nativeMethods are set,
            // because the handlers read both.
            _nativeProcessEvents = _nativeApi.GetNativeProcessEvents();

            _nativeProcessEvents.ProcessStarted += this.OnProcessStarted;
            _nativeProcessEvents.ProcessExited += this.OnProcessExited;
            _nativeProcessEvents.ProcessActivated += this.OnProcessActivated;
        }


        // Gets the main process name of the client application.
        protected virtual String GetProcessName()
        {
            return null;
        }

        // Gets the main bundle identifier of the client application.
        protected virtual String GetBundleName()
        {
            return null;
        }

        // Gets all process names of the client application.
        protected virtual String[] GetProcessNames()
        {
            // A null or empty main name yields an empty array, so no process name will match.
            return String.IsNullOrEmpty(this.GetProcessName())
                ? Array.Empty<String>()
                : new String[] { this.GetProcessName() };
        }

        // Gets all bundle identifiers of the client application.
        protected virtual String[] GetBundleNames()
        {
            return String.IsNullOrEmpty(this.GetBundleName())
                ? Array.Empty<String>()
                : new String[] { this.GetBundleName() };
        }


        // Gets information whether a process name identifies the client application or its executable.
        protected virtual Boolean IsProcessNameSupported(String processName)
        {
            // A null name or a null name list never matches. Otherwise each configured name is
            // compared with EqualsNoCase.
            return processName == null
                ? false
                : _processNames == null
                    ? false
                    : _processNames.Any(p => p.EqualsNoCase(processName));
        }

        // Checks whether the process name is supported by the client application.
        // Provided only for unit tests.
        public Boolean IsProcessNameSupportedProxy(String processName)
        {
            return this.IsProcessNameSupported(processName);
        }

        // Enumerates names of all running and supported client application processes.
        public String[] GetRunningAndSupportedProcessNames()
        {
            var result = new System.Collections.Generic.List<String>();
            var processNames = _nativeMethods.GetRunningProcessNames();
            foreach (var processName in processNames)
            {
                var isSupported = this.IsProcessNameSupported(processName);
                if (isSupported)
                {
                    result.Add(processName);
                }
            }
            // Returns null rather than an empty array when nothing matches, so callers must check
            // for null.
            return result.Count > 0 ? result.ToArray() : null;
        }


        // Creates a new instance of the class with event arguments.
        private ClientApplicationChangedEventArgs CreateEventArgs(Int32 processId, String processName)
        {
            // The running flag and the active flag are read from the fields at call time, so they
            // reflect any updates made earlier in the handler. After the last instance exits,
            // ApplicationStopped reports not running.
            var result = new ClientApplicationChangedEventArgs(this, _processId > 0, _isProcessActive, processId, processName);
            return result;
        }

        // Occurs when a process of a supported client application is started.
        private void OnProcessStarted(Object sender, NativeProcessEventArgs e)
        {
            // One lock serialises all three handlers so that the process id, name and active flag
            // always change together. Subscribers run while the lock is held.
            lock (_processActiveLockObject)
            {
                try
                {
                    var isSupported = this.IsProcessNameSupported(e.ProcessName);
                    if (isSupported)
                    {
                        Tracer.Trace($"{this.Plugin.Name}: Process {e.ProcessId} '{e.ProcessName}' started");

                        // assuming a client application process is not active when started
                        var isFirst = _processId < 0;
                        _processId = e.ProcessId;
                        _processName = e.ProcessName;

                        if (isFirst)
                        {
                            Tracer.Trace($"{this.Plugin.Name}: ApplicationStarted event raised {e.ProcessId} '{e.ProcessName}'");
                            this.ApplicationStarted?.Invoke(this, this.CreateEventArgs(e.ProcessId, e.ProcessName));
                        }
                        else
                        {
                            Tracer.Trace($"{this.Plugin.Name}: ApplicationInstanceStarted event raised {e.ProcessId} '{e.ProcessName}'");
                            this.ApplicationInstanceStarted?.Invoke(this, this.CreateEventArgs(e.ProcessId, e.ProcessName));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions, including those thrown by event subscribers, are logged and not
                    // rethrown to the native event source.
                    Tracer.Trace(ex, this.Plugin.Name + ": Cannot handle ProcessStarted event");
                }
            }
        }

        // Occurs when a process of a supported client application is exited.
        private void OnProcessExited(Object sender, NativeProcessEventArgs e)
        {
            lock (_processActiveLockObject)
            {
                try
                {
                    var isSupported = this.IsProcessNameSupported(e.ProcessName);
                    if (isSupported)
                    {
                        Tracer.Trace($"{this.Plugin.Name}: Process {e.ProcessId} '{e.ProcessName}' exited");
                        // An exit while no process is tracked raises no event.
                        if (_processId < 0)
                        {
                            Tracer.Trace(this.Plugin.Name + ": application already exited");
                            return;
                        }

                        var nextProcessId = -1;
                        var nextProcessName = "";
                        // Configured names are tried in order, and the first one with an id above
                        // zero becomes the tracked instance. With no names configured, the
                        // application is treated as stopped.
                        foreach (var processName in _processNames)
                        {
                            nextProcessId = _nativeMethods.GetProcessId(processName);
                            if (nextProcessId > 0)
                            {
                                nextProcessName = processName;
                                Tracer.Trace($"{this.Plugin.Name}: next process {nextProcessId} '{nextProcessName}'");
                                break;
                            }
                        }

                        // The event arguments carry the id and name of the exited process, not the
                        // newly tracked one.
                        if (nextProcessId > 0)
                        {
                            _processId = nextProcessId;
                            _processName = nextProcessName;
                            Tracer.Trace($"{this.Plugin.Name}: ApplicationInstanceStopped event raised {e.ProcessId} '{e.ProcessName}'");
                            this.ApplicationInstanceStopped?.Invoke(this, this.CreateEventArgs(e.ProcessId, e.ProcessName));
                        }
                        else
                        {
                            // With no instance left, the application is no longer active either.
                            _isProcessActive = false;
                            _processId = -1;
                            _processName = "";
                            Tracer.Trace($"{this.Plugin.Name}: ApplicationStopped event raised {e.ProcessId} '{e.ProcessName}'");
                            this.ApplicationStopped?.Invoke(this, this.CreateEventArgs(e.ProcessId, e.ProcessName));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Tracer.Trace(ex, this.Plugin.Name + ": Cannot handle ProcessExited event");
                }
            }
        }

        // Occurs when a process of a supported client application is activated.
        private void OnProcessActivated(Object sender, NativeProcessEventArgs e)
        {
            lock (_processActiveLockObject)
            {
                try
                {
                    // While the application is active, any activation either switches between its
                    // instances or means focus left it. An activation of any other process raises
                    // ApplicationDeactivated with the previously tracked id.
                    if (_isProcessActive)
                    {
                        Tracer.Trace($"{this.Plugin.Name}: Process {e.ProcessId} '{e.ProcessName}' activated (next)");
                        var isSupported = this.IsProcessNameSupported(e.ProcessName);
                        if (isSupported)
                        {
                            // Switching instances keeps the active flag set and does not update
                            // the last activation time.
                            _processId = e.ProcessId;
                            _processName = e.ProcessName;
                            Tracer.Trace($"{this.Plugin.Name}: ApplicationInstanceActivated event raised {_processId} '{_processName}'");
                            this.ApplicationInstanceActivated?.Invoke(this, this.CreateEventArgs(_processId, _processName));
                        }
                        else
                        {
                            Tracer.Trace($"{this.Plugin.Name}: Process {_processId} '{_processName}' deactivated");
                            _isProcessActive = false;
                            Tracer.Trace($"{this.Plugin.Name}: ApplicationDeactivated event raised {_processId} '{_processName}'");
                            this.ApplicationDeactivated?.Invoke(this, this.CreateEventArgs(_processId, _processName));
                        }
                    }
                    else
                    {
                        // While inactive, activations of unsupported processes are ignored.
                        var isSupported = this.IsProcessNameSupported(e.ProcessName);
                        if (isSupported)
                        {
                            Tracer.Trace($"{this.Plugin.Name}: Process {e.ProcessId} '{e.ProcessName}' activated (first)");
                            if (_processId < 0)
                            {
                                // assuming it has been started already but ProcessStarted event did not fire yet
                                _processId = e.ProcessId;
                                _processName = e.ProcessName;
                                Tracer.Trace($"{this.Plugin.Name}: ApplicationStarted event raised {e.ProcessId} '{e.ProcessName}' before ApplicationActivated event");
                                this.ApplicationStarted?.Invoke(this, this.CreateEventArgs(e.ProcessId, e.ProcessName));
                            }

                            // This is set after ApplicationStarted is raised, so those arguments
                            // report not active and the ApplicationActivated arguments report
                            // active.
                            _isProcessActive = true;

                            // Local time in 100-nanosecond ticks. It stays zero until the first
                            // activation after load.
                            _lastActiveTime = DateTime.Now.Ticks;

                            _processId = e.ProcessId;
                            _processName = e.ProcessName;
                            Tracer.Trace($"{this.Plugin.Name}: ApplicationActivated event raised {_processId} '{_processName}'");
                            this.ApplicationActivated?.Invoke(this, this.CreateEventArgs(_processId, _processName));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Tracer.Trace(ex, this.Plugin.Name + ": Cannot handle ProcessActivated event");
                }
            }
        }


        // Gets a value indicating whether the client application is running.
        // When the client application has multiple instances, returns true if any of the instances is running.
        public Boolean IsRunning()
        {
            return _processId >= 0;
        }

        // Gets the name of running process. If given client application has multiple instances, returns the process name of the one of them.
        public String GetRunningProcessName()
        {
            return _processName;
        }

        // Gets a value indicating whether the client application is active or in foreground.
        // When the client application has multiple instances, returns true if any of the instances is active.
        public Boolean IsActive()
        {
            return this.IsRunning() && _isProcessActive;
        }

        // Gets the local time (in ticks) of the client application's last activation. Returns zero when not known.
        public Int64 GetLastActiveTime()
        {
            return _lastActiveTime;
        }


        // Activates the client application when it is running. Nothing happens otherwise.
        // When the client application has multiple instances, the method can automatically switch to another running instance.
        public virtual void Activate()
        {
            try
            {
                if (this.IsRunning())
                {
                    // Activates the tracked instance only. Errors are logged as warnings and not
                    // rethrown.
                    _nativeMethods.ActivateProcess(_processId);
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, "Cannot activate application");
            }
        }

        // Gets the executable path of the client application.
        protected virtual String GetExecutablePath()
        {
            var processOrBundleNames = this.GetProcessOrBundleNames();
            if (processOrBundleNames == null || (processOrBundleNames.Length == 0))
            {
                Tracer.Warning("Process names not found");
                return null;
            }

            foreach (var processOrBundleName in processOrBundleNames)
            {
                Tracer.Verbose("Finding '" + processOrBundleName + "'");

                String executableName = processOrBundleName, executablePath = "";
                if (Helpers.IsWindows())
                {
                    // The extension is replaced, not appended: "app" becomes "app.exe" and
                    // "app.bin" also becomes "app.exe".
                    executableName = Path.ChangeExtension(executableName, "exe");
                    Tracer.Trace("Finding '" + executableName + "'");

                    try
                    {
                        // Takes the first PATH entry that contains the executable. Any failure
                        // here is logged, and the directory search below still runs.
                        executablePath = Environment.GetEnvironmentVariable("PATH").SplitCsv(';').Where(s => File.Exists(Path.Combine(s, executableName))).FirstOrDefault();
                        if (!String.IsNullOrEmpty(executablePath))
                        {
                            executablePath = Path.Combine(executablePath, executableName);
                            Tracer.Trace("Found in PATH: '" + executablePath + "'");
                            return executablePath;
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.Verbose(ex, "Cannot get PATH");
                    }

                    // Tried in order, stopping at the first hit: 64-bit Program Files, 32-bit
                    // Program Files, then the Windows and System folders. A depth of 3 searches
                    // the root and three levels below it, so Program Files\A\B\C\name.exe is
                    // found, while the two system folders are searched only one level deep.
                    if (FindApplicationPath(Win32Helpers.GetProgramFiles64(), 3) ||
                        FindApplicationPath(Win32Helpers.GetProgramFiles32(), 3) ||
                        FindApplicationPath(Environment.GetFolderPath(Environment.SpecialFolder.Windows), 1) ||
                        FindApplicationPath(Environment.GetFolderPath(Environment.SpecialFolder.System), 1))
                    {
                        Tracer.Trace("Found: '" + executablePath + "'");
                        return executablePath;
                    }
                }
                else
                {
                    // Other platforms search only the ProgramFiles special folder, up to seven
                    // levels deep.
                    if (FindApplicationPath(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), 7))
                    {
                        Tracer.Trace("Found: '" + executablePath + "'");
                        return executablePath;
                    }
                }

                // Local function
                Boolean FindApplicationPath(String applicationsDirectory, Int32 levels)
                {
                    try
                    {
                        if (TryFindDirectoryWithName(new DirectoryInfo(applicationsDirectory), levels))
                        {
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.Verbose(ex, "Cannot find executable in '" + applicationsDirectory + "'");
                    }

                    Tracer.Verbose("Executable path not found in '" + applicationsDirectory + "'");
                    return false;
                }

                // Local function
                Boolean TryFindDirectoryWithName(DirectoryInfo directoryInfo, Int32 levels)
                {
                    try
                    {
                        // A directory for which this returns true is skipped along with everything
                        // beneath it.
                        if (IoHelpers.IsDirectoryJunctionOrAccessError(directoryInfo.FullName))
                        {
                            return false;
                        }

                        var directorySecurity = directoryInfo.GetAccessControl();
                        var authRules = directorySecurity.GetAccessRules(true, true, typeof(SecurityIdentifier));
                        // The local functions write the enclosing executablePath variable, so a
                        // true result leaves the found full path there for the caller to return.
                        executablePath = directoryInfo.GetFiles(executableName, SearchOption.TopDirectoryOnly).FirstOrDefault()?.FullName;
                        if (!String.IsNullOrEmpty(executablePath))
                        {
                            return true;
                        }

                        // The directory's own files are checked before the depth test, so a depth
                        // of 0 still searches the directory itself.
                        if (levels == 0)
                        {
                            return false;
                        }

                        // The reduced depth is shared by all children of this directory.
                        levels--;

                        foreach (var childDirInfo in directoryInfo.EnumerateDirectories())
                        {
                            if (TryFindDirectoryWithName(childDirInfo, levels))
                            {
                                return true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An error here ends the search of this directory and its remaining
                        // children. The caller then moves on to the next sibling.
                        Tracer.Verbose(ex, "Cannot find executable in '" + directoryInfo.FullName + "'");
                    }

                    return false;
                }
            }

            Tracer.Warning("Not found");
            return null;
        }

        // Starts the client application. When the client application has multiple instances, the method will try to start another instance of it.
        public virtual void Start()
        {
            try
            {
                // A launch is attempted only when no supported process is tracked.
                if (!this.IsRunning())
                {
                    if (Helpers.IsWindows())
                    {
                        var executablePath = this.GetExecutablePath();
                        if (String.IsNullOrEmpty(executablePath))
                        {
                            Tracer.Warning("Executable path not found");
                            return;
                        }

                        ProcessStartInfo startInfo = new ProcessStartInfo(executablePath);
                        // The working directory is the executable's own folder, so relative paths
                        // inside the application resolve there.
                        startInfo.WorkingDirectory = Path.GetDirectoryName(executablePath);
                        Tracer.Trace("Starting '" + startInfo.FileName + "' from '" + startInfo.WorkingDirectory + "'");
                        Process.Start(startInfo)?.Dispose();
                    }
                    else
                    {
                        var bundleName = this.GetBundleName();
                        if (String.IsNullOrEmpty(bundleName))
                        {
                            Tracer.Warning("Bundle identifier not found");
                            return;
                        }

                        Tracer.Trace("Starting '" + bundleName + "'");
                        // Launches by bundle identifier with the open command. Only the main
                        // bundle name is used, not the full list.
                        Process.Start("open", "-b \"" + bundleName + "\"")?.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, "Cannot start application");
            }
        }


        // Sends keyboard shortcut to the client application regardless it is running or not.
        // This method will activate the client application if it is not active.
        public virtual void SendKeyboardShortcut(VirtualKeyCode virtualKeyCode, ModifierKey modifierKeys = ModifierKey.None)
        {
            try
            {
                if (this.TryActivateApplication(virtualKeyCode, modifierKeys))
                {
                    this.Plugin.KeyboardApi.SendShortcut(virtualKeyCode, modifierKeys, this.Plugin.Localization.CurrentCultureInfo.KeyboardLayoutId);
                }
            }
            catch (Exception ex)
            {
                Tracer.Trace(ex, "Cannot send keyboard shortcut");
            }
        }

        // Sends keyboard shortcut to the client application regardless it is running or not.
        // This method will activate the client application if it is not active.
        public virtual void SendKeyboardShortcut(Char c, ModifierKey modifierKeys = ModifierKey.None)
        {
            try
            {
                // VirtualKeyCode.None makes the modifier check alone decide in
                // application-API-only mode.
                if (this.TryActivateApplication(VirtualKeyCode.None, modifierKeys))
                {
                    this.Plugin.KeyboardApi.SendShortcut(c, modifierKeys, this.Plugin.Localization.CurrentCultureInfo.KeyboardLayoutId);
                }
            }
            catch (Exception ex)
            {
                Tracer.Trace(ex, "Cannot send keyboard shortcut");
            }
        }

        private Boolean TryActivateApplication(VirtualKeyCode keyCode, ModifierKey modifierKey)
        {
            // In this mode the application is never activated. Media keys are always allowed.
            // Other keys are allowed only on Windows when the Windows modifier is among the flags,
            // so Ctrl+S is refused and logged while Win+D is sent.
            if (this.Plugin.UsesApplicationApiOnly)
            {
                // go old way
                switch (keyCode)
                {
                    case VirtualKeyCode.VolumeMute:
                    case VirtualKeyCode.VolumeDown:
                    case VirtualKeyCode.VolumeUp:
                    case VirtualKeyCode.MediaPlay:
                    case VirtualKeyCode.MediaStop:
                    case VirtualKeyCode.MediaPrevTrack:
                    case VirtualKeyCode.MediaNextTrack:
                        return true;
                    default:
                        // only media key codes are supported
                        var modifiersZeroOrWindows = Helpers.IsWindows() && modifierKey.HasFlag(ModifierKey.Windows);
                        if (!modifiersZeroOrWindows)
                        {
                            Tracer.Error("Plugin '" + this.Plugin.Name + "' can not send shortcuts");
                        }

                        return modifiersZeroOrWindows;
                }
            }
            else
            {
                // Activate does nothing when the application is not running, yet this still
                // returns true, so the shortcut goes to whichever window has focus.
                this.Activate();
                return true;
            }
        }

        // Sends a keyboard shortcut to the client application regardless it is running or not.
        // This method will activate the client application if it is not active.
        // Deprecated. Use SendKeyboardShortcut(VirtualKeyCode virutalKeyCode, ModifierKeys modifierKeys = ModifierKeys.None) instead.
        public virtual void SendKeyboardShortcut(KeyboardKey keyboardKey)
        {
            if (keyboardKey != null)
            {
                try
                {
                    if (this.TryActivateApplication(keyboardKey.VirtualKeyCode, keyboardKey.ModifierKey))
                    {
                        Tracer.Trace($"Sending {keyboardKey.VirtualKeyCode} {keyboardKey.ModifierKey} (old way)");
                        // This deprecated path sends through native methods and passes no keyboard
                        // layout.
                        _nativeMethods.SendKeyboardShortcut(keyboardKey.VirtualKeyCode, keyboardKey.ModifierKey);
                    }
                }
                catch (Exception ex)
                {
                    Tracer.Trace(ex, "Cannot send keyboard shortcut");
                }
            }
        }

        // Sends keyboard shortcut to the client application regardless it is running or not.
        // This method will activate the client application if it is not active.
        public virtual void SendKeyboardShortcut(KeyboardShortcut keyboardShortcut)
        {
            if (keyboardShortcut != null)
            {
                // A zero key code means the shortcut is given as a character.
                if ((UInt16)keyboardShortcut.VirtualKeyCode != 0)
                {
                    this.SendKeyboardShortcut(keyboardShortcut.VirtualKeyCode, keyboardShortcut.ModifierKey);
                }
                else
                {
                    this.SendKeyboardShortcut(keyboardShortcut.Character, keyboardShortcut.ModifierKey);
                }
            }
        }

        // Gets an array containing the local TCP/IP listener port numbers opened by the client application.
        // Limitation: Reflects the list only when the client application is running.
        public virtual Int32[] GetOpenTcpIpPorts()
        {
            try
            {
                // When not running, the id passed is -1. Any failure yields an empty array.
                return _nativeMethods.GetProcessPorts(_processId);
            }
            catch (Exception ex)
            {
                Tracer.Trace(ex, "Cannot get process TCP/IP port list");
            }

            return Array.Empty<Int32>();
        }

        // Performs process exit. Returns true when completed otherwise false.
        // On Windows this method will ask the process to exit for specified timeout period.
        // If process is not existing by that time, it will terminate the process.
        public virtual Boolean Exit(Int32 timeoutInMilliseconds = 0)
        {
            if (!this.IsRunning())
            {
                // An application that is not running counts as already exited.
                return true;  // already closed
            }

            return _nativeMethods.ExitProcess(_processId, timeoutInMilliseconds);
        }


        // Checks whether the application is installed
        [Obsolete("Override GetApplicationStatus method instead")]
        public virtual Boolean IsInstalled()
        {
            return false;
        }

        // Returns application's installation status
        public virtual ClientApplicationStatus GetApplicationStatus()
        {
            // The default maps false to Unknown rather than to a not-installed status.
            return this.IsInstalled()
                ? ClientApplicationStatus.Installed
                : ClientApplicationStatus.Unknown;
        }

        private Boolean _isDisposed = false;

        // Disposes the client application control.
        protected virtual void Dispose(Boolean disposing)
        {
            // A second call does nothing. Handlers are detached only when disposing is true.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Requires InternalLoad to have run, because _nativeProcessEvents is set only
                    // there.
                    _nativeProcessEvents.ProcessStarted -= this.OnProcessStarted;
                    _nativeProcessEvents.ProcessExited -= this.OnProcessExited;
                    _nativeProcessEvents.ProcessActivated -= this.OnProcessActivated;
                }

                _isDisposed = true;
            }
        }

        // Disposes the client application control.
        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
