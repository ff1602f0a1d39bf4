/*
 * Finds NativeApi.dll near the Zalbevan binary and creates the platform's native API object from
 * it by reflection. GetNativeApiFilePath tries the binary directory, then its parent, then the
 * binary directory again. Load takes that path, picks the class name for the platform and passes
 * the GUI object to the constructor. Both methods trace failures and return null instead of
 * throwing.
 */
namespace Zalbevan
{
    using System;
    using System.IO;
    using System.Reflection;

    public static class NativeApiLoader
    {
        public static INativeApi Load(INativeGui nativeGui)
        {
            try
            {
                var libraryFilePath = GetNativeApiFilePath();
                // A null path means the file was not found, and GetNativeApiFilePath has already
                // traced it.
                if (libraryFilePath.IsNullOrEmpty())
                {
                    return null;
                }

                var nativeAssembly = Assembly.LoadFile(libraryFilePath);
                var className = Helpers.IsWindows() ? "Zalbevan.NativeApi" : "Zalbevan2Mac.Native.NativeAppMac";
                var nativeType = nativeAssembly.GetType(className);
                // If the type is not found, CreateInstance throws and the catch returns null. If
                // the instance does not implement INativeApi, the cast gives null.
                var nativeApi = Activator.CreateInstance(nativeType, nativeGui) as INativeApi;
                return nativeApi;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, "Cannot load NativeApi");
                return null;
            }
        }

        public static String GetNativeApiFilePath()
        {
            String CheckDirectory(String directoryPath)
            {
                var nativeApiFilePath = Path.Combine(directoryPath, "NativeApi.dll");
                return File.Exists(nativeApiFilePath) ? nativeApiFilePath : null;
            }

            try
            {
                var zalbevanBinaryDirectory = Helpers.GetZalbevanBinaryDirectory();
                // The ?? chain stops at the first directory that contains the file.
                var result = CheckDirectory(zalbevanBinaryDirectory) ?? CheckDirectory(Path.GetDirectoryName(zalbevanBinaryDirectory)) ?? CheckDirectory(Helpers.GetZalbevanBinaryDirectory());
                if (result.IsNullOrEmpty())
                {
                    Tracer.Error("Cannot find NativeApi");
                }

                return result;
            }
            catch (Exception e)
            {
                Tracer.Error(e, "Cannot get NativeApi file path");
                return null;
            }
        }
    }
}
