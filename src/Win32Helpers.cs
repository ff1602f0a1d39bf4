using static System.Environment;
using System.IO;

namespace Zalbevan
{
    public static class Win32Helpers
    {
        public static string GetProgramFiles32()
        {
            // On 32-bit Windows this variable is missing, so the one Program Files folder is used.
            return GetEnvironmentVariable("ProgramFiles(x86)") ?? GetFolderPath(SpecialFolder.ProgramFiles);
        }

        public static string GetProgramFiles64()
        {
            // This gives the 64-bit Program Files folder, even when the process is 32-bit.
            return ExpandEnvironmentVariables("%ProgramW6432%");
        }

        public static string GetProgramData()
        {
            return ExpandEnvironmentVariables("%ProgramData%");
        }

        public static string GetZalbevanApplicationDirectory()
        {
            return Path.Combine(GetProgramFiles32(), "Zalbevan", "Zalbevan2");
        }
    }
}
