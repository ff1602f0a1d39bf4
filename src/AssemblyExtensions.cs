/*
 * Extension methods on Assembly that locate, read and extract embedded manifest resources, and
 * that find and instantiate concrete classes by name or base type name. Every read and extract
 * path opens its resource through GetStream, which needs the exact manifest name and throws when
 * it is missing; FindFile and FileExists resolve partial names first. Type discovery scans
 * assembly.GetTypes() on every call, with no caching, and skips abstract types and interfaces.
 * Base types are compared by full name through IsInheritedFrom, objects are built by
 * CreateInstance, and Tracer logs each step.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Resources;
    using System.Text.RegularExpressions;

    public static class AssemblyExtensions
    {
        /// <summary>
        /// Dynamic assemblies have no file on disk, so they and null return null; the Uri
        /// round-trip turns Location into a local path string.
        /// </summary>
        public static string GetFilePathName(this Assembly assembly)
            => assembly == null || assembly.IsDynamic ? null : new Uri(assembly.Location).LocalPath;

        /// <summary>
        /// Path.GetDirectoryName returns null for a null path, so a null or dynamic assembly gives
        /// null here instead of throwing.
        /// </summary>
        public static string GetFilePath(this Assembly assembly)
            => Path.GetDirectoryName(assembly.GetFilePathName());

        /// <summary>
        /// True only when some DebuggableAttribute has JIT tracking enabled; comparing with true
        /// turns a null chain from a null assembly into false.
        /// </summary>
        public static Boolean IsDebugBuild(this Assembly assembly)
            => assembly?.GetCustomAttributes(false)?.OfType<DebuggableAttribute>()?.Any(attribute => attribute.IsJITTrackingEnabled) == true;

        /// <summary>
        /// An exact name wins over a suffix match; for "logo.png" with no exact resource,
        /// "App.Images.logo.png" is returned by suffix. Where several names share the suffix, the
        /// first in manifest order wins, and null means no match.
        /// </summary>
        public static String FindFile(this Assembly assembly, String fileName)
            => // Try exact name first
            assembly?.GetManifestResourceNames().FirstOrDefault(resourceName => resourceName.EqualsNoCase(fileName))
            ?? // Try partial name
            assembly?.GetManifestResourceNames().FirstOrDefault(resourceName => resourceName.EndsWithNoCase(fileName));

        /// <summary>
        /// Same two-stage lookup as FindFile, but a null assembly or no match ends in
        /// FileNotFoundException instead of null.
        /// </summary>
        public static String FindFileOrThrow(this Assembly assembly, String fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("Parameter cannot be empty", nameof(fileName));
            }
            return// Try exact name first
            (assembly?.GetManifestResourceNames().FirstOrDefault(resourceName => resourceName.EqualsNoCase(fileName))
            ?? // Try partial name
            assembly?.GetManifestResourceNames().FirstOrDefault(resourceName => resourceName.EndsWithNoCase(fileName)))
            is String foundFileName && !String.IsNullOrEmpty(foundFileName) ? foundFileName :
            throw new FileNotFoundException ($"Could not find file '{fileName}' in assembly '{assembly?.FullName}'");
        }
        /// <summary>
        /// Regex.IsMatch is unanchored, so the pattern may match anywhere in a resource name unless
        /// it uses ^ or $.
        /// </summary>
        public static String[] FindFiles(this Assembly assembly, String regexPattern)
            => assembly?.GetManifestResourceNames().Where(resourceName => Regex.IsMatch(resourceName, regexPattern)).ToArray();

        public static Boolean FileExists(this Assembly assembly, String fileName)
            => !String.IsNullOrEmpty(assembly?.FindFile(fileName));

        /// <summary>
        /// Gets the list of all file names (full qualifiers) within the folderName filter
        /// </summary>
        public static String[] GetFilesInFolder(this Assembly assembly, String folderName)
            => assembly?.GetManifestResourceNames().Where(resourceName => resourceName.StartsWithNoCase(folderName)).ToArray();

        /// <summary>
        /// GetStream throws when the resource is missing; StreamReader decodes with its default
        /// encoding, and both readers are disposed before returning.
        /// </summary>
        public static String ReadTextFile(this Assembly assembly, String resourceName)
        {
            using (var stream = assembly.GetStream(resourceName))
            {
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Buffers the whole resource in memory, so very large resources cost their full size in
        /// RAM.
        /// </summary>
        public static Byte[] ReadBinaryFile(this Assembly assembly, String resourceName)
        {
            using (var stream = assembly.GetStream(resourceName))
            {
                using (var reader = new MemoryStream())
                {
                    stream.CopyTo(reader);
                    return reader.ToArray();
                }
            }
        }
        public static BitmapImage ReadImage(this Assembly assembly, String resourceName)
        {
            return assembly.ReadBinaryFile(resourceName).ToImage();
        }

        /// <summary>
        /// The target directory is created first, and FileMode.Create truncates any existing file
        /// before the copy.
        /// </summary>
        public static void ExtractFile(this Assembly assembly, String resourceName, String filePathName)
        {
            Tracer.Trace($"Extracting '{resourceName}' to '{filePathName}'");
            IoHelpers.EnsureFileDirectoryExists(filePathName);
            using (var stream = assembly.GetStream(resourceName))
            {
                using (var writer = File.Open(filePathName, FileMode.Create))
                {
                    var buffer = new Byte[32 * 1024];
                    var size = 0;
                    // Copies in 32 KB chunks until Read returns 0, the end of the stream.
                    while ((size = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        writer.Write(buffer, 0, size);
                    }
                    writer.Flush();
                }
            }
        }

        public static String ExtractFileToDirectory(this Assembly assembly, String resourceName, String directoryPath)
        {
            if (resourceName.IsNullOrEmpty())
            {
                throw new ArgumentException("Parameter cannot be empty", nameof(resourceName));
            }
            // Keeps the last two dot-separated segments as the file name: for
            // "App.Assets.config.json" the last dot precedes "json" and the second search finds
            // the dot before "config", giving "config.json".
            var firstDot = resourceName.LastIndexOf('.');
            // With one dot, as in "readme.txt", the second search returns -1 and the whole name is
            // kept; a leading-dot-only name skips the search.
            if (firstDot > 0)
            {
                firstDot = resourceName.LastIndexOf('.', firstDot - 1);
            }
            var justFileName = (firstDot > 0) ? resourceName.Substring(firstDot + 1) : resourceName;
            var filePathName = Path.Combine(directoryPath, justFileName);
            assembly.ExtractFile(resourceName, filePathName);
            return filePathName;
        }

        /// <summary>
        /// Needs the exact manifest name, unlike FindFile; a null assembly also ends in
        /// FileNotFoundException.
        /// </summary>
        public static Stream GetStream(this Assembly assembly, String resourceName)
        {
            if (String.IsNullOrEmpty(resourceName))
            {
                throw new ArgumentException("Parameter cannot be empty", nameof(resourceName));
            }
            return assembly?.GetManifestResourceStream(resourceName) is Stream foundStream ? foundStream :
                throw new FileNotFoundException($"Resource not found: '{resourceName}' in '{assembly?.FullName}'");
        }

        public static Type GetClass(this Assembly assembly, String typeName)
            => assembly.GetClass(typeName, null);

        /// <summary>
        /// Returns the first concrete class in GetTypes order whose short or full name matches and,
        /// when a base name is given, that inherits from it; null when none does.
        /// </summary>
        public static Type GetClass(this Assembly assembly, String typeName, String fullBaseTypeName)
        {
            assembly.CheckNullArgument(nameof(assembly));

            Tracer.Verbose($"Finding '{typeName}' class based on '{fullBaseTypeName}' in '{assembly?.FullName}'");
            foreach (Type type in assembly.GetTypes())
            {
                if (!type.IsClass || type.IsAbstract || type.IsInterface)
                {
                    continue;
                }
                if (!type.NameIs(typeName) && !type.FullNameIs(typeName))
                {
                    continue;
                }
                if (String.IsNullOrEmpty(fullBaseTypeName) || type.IsInheritedFrom(fullBaseTypeName))
                {
                    Tracer.Verbose($"Class found '{type.FullName}'");
                    return type;
                }
            }
            Tracer.Verbose("Class not found");
            return null;
        }

        public static List<Type> GetClasses(this Assembly assembly)
            => assembly.GetClasses(null);

        /// <summary>
        /// An empty or null base name returns every concrete class in the assembly.
        /// </summary>
        public static List<Type> GetClasses(this Assembly assembly, String fullBaseTypeName)
        {
            assembly.CheckNullArgument(nameof(assembly));

            Tracer.Verbose($"Finding classes based on '{fullBaseTypeName}' in '{assembly.FullName}'");
            var list = new List<Type>();
            foreach (Type type in assembly.GetTypes())
            {
                if (!type.IsClass || type.IsAbstract || type.IsInterface)
                {
                    continue;
                }
                if (String.IsNullOrEmpty(fullBaseTypeName) || type.IsInheritedFrom(fullBaseTypeName))
                {
                    Tracer.Verbose($"Class found '{type.FullName}'");
                    list.Add(type);
                }
            }
            Tracer.Verbose($"{list.Count} classes found");
            return list;
        }

        /// <summary>
        /// Being an iterator, the null checks run only when enumeration begins, not when the method
        /// is called; interfaces are already excluded because IsClass is false for them.
        /// </summary>
        public static IEnumerable<Type> EnumerateConcreteClasses(this Assembly assembly, String fullBaseTypeName)
        {
            assembly.CheckNullArgument(nameof(assembly));
            fullBaseTypeName.CheckNullArgument(nameof(fullBaseTypeName));

            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsClass && !type.IsAbstract && type.IsInheritedFrom(fullBaseTypeName))
                {
                    yield return type;
                }
            }
        }

        /// <summary>
        /// The name goes through GetClass, so a short class name also works; null comes back both
        /// when no class matches and when CreateInstance yields null.
        /// </summary>
        public static Object GetClassInstance(this Assembly assembly, String classFullName, params Object[] args)
        {
            assembly.CheckNullArgument(nameof(assembly));

            Tracer.Verbose($"Creating instance of class '{classFullName}'");
            Type type = assembly.GetClass(classFullName);
            if (null == type)
            {
                Tracer.Verbose($"Class not found");
                return null;
            }

            var instance = type.CreateInstance(args);
            if (instance == null)
            {
                return null;
            }

            Tracer.Verbose($"Class instance created: '{instance.GetType().FullName}'");
            return instance;
        }

        /// <summary>
        /// Looks up T's own full name, so T must itself be a concrete class; for an abstract T,
        /// GetClass skips it and the result is null.
        /// </summary>
        public static T GetClassInstance<T>(this Assembly assembly, params Object[] args) where T : class
        {
            assembly.CheckNullArgument(nameof(assembly));

            String containerType = typeof(T).FullName;
            T instance = assembly.GetClassInstance(containerType, args) as T;
            return instance;
        }

        /// <summary>
        /// Gets all non-abstract class instances implementing the specified base class
        /// </summary>
        public static IEnumerable<TBaseClass> GetClassInstances<TBaseClass>(this Assembly assembly, params Object[] args) where TBaseClass : class
        {
            // Deferred like any iterator: each enumeration rescans the assembly and builds new
            // instances, and types whose CreateInstance result is not a TBaseClass, null included,
            // are skipped silently.
            assembly.CheckNullArgument(nameof(assembly));

            String typeFullName = typeof(TBaseClass).FullName;
            Tracer.Verbose($"Creating instances of classes based on '{typeFullName}'");
            foreach (Type type in assembly.GetTypes())
            {
                if (!type.IsClass || type.IsAbstract || type.IsInterface || !type.IsInheritedFrom(typeFullName))
                {
                    continue;
                }
                if (type.CreateInstance(args) is TBaseClass instance)
                {
                    Tracer.Verbose($"Class instance created: '{type.FullName}'");
                    yield return instance;
                }
            }
        }

        /// <summary>
        /// Name of the first module, or null for a null assembly or one with no modules.
        /// </summary>
        public static String GetMainModuleName(this Assembly assembly)
            => assembly?.Modules.FirstOrDefault()?.Name;
    }
}
