/*
 * Launches Windows Explorer to open a folder or to show a file selected in its folder, quoting
 * each path.
 */
namespace Zalbevan
{
    using System;

    public static class WindowsExplorer
    {
        private const String ProcessName = "explorer.exe";

        public static Boolean SelectFile(String fileNameToSelect) => Helpers.StartProcess(ProcessName, @"/select,""" + fileNameToSelect + @"""", false);

        public static Boolean OpenFolder(String folderPath) => Helpers.StartProcess(ProcessName, @"""" + folderPath + @"""", false);
    }
}
