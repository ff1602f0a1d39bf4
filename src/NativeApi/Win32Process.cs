/*
 * Describes one running process by id, parent id, executable path and name, and finds processes by
 * walking the process list through Win32ApiHelpers.EnumerateProcesses, whose callback keeps going
 * while it returns true. Instances are immutable snapshots. The name-mapping methods turn a
 * process into an application key, splitting soffice by its main window title and lightroom by its
 * path. Window lookups enumerate top-level windows and match them on the owning process id, and
 * lookups log failures and return null, zero or false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Zalbevan
{
    public class Win32Process
    {
        public int ProcessId { get; }
        public int ProcessParentId { get; }
        public String ProcessFilePath { get; }
        /// <summary>
        /// Executable name without extension when built from a path, for example 'soffice' for
        /// 'soffice.exe'.
        /// </summary>
        public String ProcessName { get; }

        /// <summary>
        ///  Get process name for this process. 
        ///  Some processes like soffice and lightroom need special handling.
        /// </summary>
        /// <returns>process name</returns>
        public string GetProcessName()
        {
            return GetProcessName(this);
        }


        /// <summary>
        ///  Get process name for the given process. 
        ///  Some processes like soffice and lightroom need special handling.
        /// </summary>
        /// <param name="process">Process to get the name for</param>
        /// <returns>process name</returns>
        public static string GetProcessName(Win32Process process)
        {
            try
            {
                // soffice hosts every LibreOffice app, so the app is read from the window title.
                // The window may not exist yet, so the title is tried up to five times 200 ms
                // apart, which blocks the caller for about one second at most.
                if (process.ProcessName.EqualsNoCase("soffice"))
                {
                    var mainWindowTitle = "";
                    for (var i = 0; i < 5; i++)
                    {
                        mainWindowTitle = process.GetMainWindowTitle();
                        if (!String.IsNullOrEmpty(mainWindowTitle))
                        {
                            break;
                        }
                        System.Threading.Thread.Sleep(200);
                    }
                    // A title that matches none of the listed apps, or no title at all, falls
                    // through to the raw name 'soffice'.
                    if (!String.IsNullOrEmpty(mainWindowTitle))
                    {
                        if (mainWindowTitle.ContainsNoCase("LibreOffice Base"))
                        {
                            return "sbase";
                        }
                        if (mainWindowTitle.ContainsNoCase("LibreOffice Calc"))
                        {
                            return "scalc";
                        }
                        if (mainWindowTitle.ContainsNoCase("LibreOffice Draw"))
                        {
                            return "sdraw";
                        }
                        if (mainWindowTitle.ContainsNoCase("LibreOffice Impress"))
                        {
                            return "simpress";
                        }
                        if (mainWindowTitle.ContainsNoCase("LibreOffice Math"))
                        {
                            return "smath";
                        }
                        if (mainWindowTitle.ContainsNoCase("LibreOffice Writer"))
                        {
                            return "swriter";
                        }
                    }
                }
                else
                {
                    // Every other name goes through the path-based mapping.
                    return GetProcessName(process.ProcessName, process.ProcessFilePath);
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, "Error adjusting process name '" + (process?.ProcessName) + "'");
            }

            return process.ProcessName;
        }

        /// <summary>
        ///  Get process name for given process name and file path. 
        ///  Some processes like soffice and lightroom need special handling.
        /// </summary>
        /// <param name="processName">Process name</param>
        /// <param name="processFilePath">File path for the process</param>
        /// <returns>process name</returns>
        public static string GetProcessName(string processName, string processFilePath)
        {
            if (processName.EqualsNoCase("lightroom") && processFilePath.ContainsNoCase("Lightroom CC"))
            {
                return "lightroom_cc";
            }

            return processName;
        }

        public Win32Process(int processId, int parentProcessId, String processFilePath, String processName)
        {
            this.ProcessId = processId;
            this.ProcessParentId = parentProcessId;
            this.ProcessFilePath = processFilePath;
            this.ProcessName = processName;
        }

        /// <summary>
        /// Derives the name from the path, so 'soffice.exe' becomes 'soffice'.
        /// </summary>
        public Win32Process(int processId, int parentProcessId, String processFilePath)
            : this(processId, parentProcessId, processFilePath, Path.GetFileNameWithoutExtension(processFilePath))
        {
        }

        /// <summary>
        /// Returns the first visible top-level window owned by this process id, in enumeration
        /// order, and stops the enumeration there by returning false. Returns IntPtr.Zero when no
        /// owned window is visible or the enumeration throws.
        /// </summary>
        public IntPtr GetMainWindowHandle()
        {
            try
            {
                var mainWindowHandle = IntPtr.Zero;
                Win32ApiHelpers.EnumerateTopLevelWindows(hWnd =>
                {
                    if (Win32ApiHelpers.GetWindowProcessId(hWnd) == this.ProcessId &&
                        Win32ApiHelpers.IsWindowVisible(hWnd))
                    {
                        mainWindowHandle = hWnd;
                        return false;
                    }
                    return true;
                });
                return mainWindowHandle;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, String.Format("Cannot get main window handle for process ID {0}", this.ProcessId));
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Returns null both when there is no visible window and when reading the text fails;
        /// GetProcessName treats either as an empty title and tries again.
        /// </summary>
        public String GetMainWindowTitle()
        {
            try
            {
                var mainWindowHandle = this.GetMainWindowHandle();
                if (mainWindowHandle != IntPtr.Zero)
                {
                    return Win32ApiHelpers.GetWindowText(mainWindowHandle);
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, String.Format("Cannot get main window title for process ID {0}", this.ProcessId));
            }
            return null;
        }

        /// <summary>
        /// Stops at the first entry with this id and builds the process with the path-derived name.
        /// Returns null when no entry matches or the enumeration throws.
        /// </summary>
        public static Win32Process FromProcessId(int processId)
        {
            try
            {
                var result = default(Win32Process);
                Win32ApiHelpers.EnumerateProcesses(processEntry =>
                {
                    if (processId != (long)processEntry.th32ProcessID)
                    {
                        return true;
                    }
                    result = new Win32Process((int)processEntry.th32ProcessID, (int)processEntry.th32ParentProcessID, processEntry.szExeFile);
                    return false;
                });
                return result;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, String.Format("Cannot get process for process ID {0}", processId));
                return null;
            }
        }

        /// <summary>
        /// Collects every entry whose executable name without extension equals the argument, which
        /// also has its extension stripped, so 'notepad' and 'notepad.exe' find the same processes.
        /// The callback always returns true, so the whole list is walked. Returns an empty list
        /// when nothing matches and null on failure.
        /// </summary>
        public static IEnumerable<Win32Process> FromProcessName(String processName)
        {
            try
            {
                processName = Path.GetFileNameWithoutExtension(processName);
                var processes = new List<Win32Process>();
                Win32ApiHelpers.EnumerateProcesses(processEntry =>
                {
                    var name = Path.GetFileNameWithoutExtension(processEntry.szExeFile);
                    if (name.EqualsNoCase(processName))
                    {
                        var entry = new Win32Process(
                            (int)processEntry.th32ProcessID,
                            (int)processEntry.th32ParentProcessID,
                            processEntry.szExeFile,
                            name);
                        processes.Add(entry);
                    }
                    return true;
                });
                return processes;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, "Cannot get process for process name " + processName);
                return null;
            }
        }

        /// <summary>
        /// Returns true as soon as one entry has this id, and the walk stops there.
        /// </summary>
        public static bool IsRunning(int processId)
        {
            try
            {
                var result = false;
                Win32ApiHelpers.EnumerateProcesses(processEntry =>
                {
                    if (processId != (long)processEntry.th32ProcessID)
                    {
                        return true;
                    }
                    result = true;
                    return false;
                });
                return result;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, String.Format("Cannot find if process ID {0} is running", processId));
                return false;
            }
        }
    }
}
