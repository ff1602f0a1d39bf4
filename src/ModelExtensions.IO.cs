/*
 * Extension helpers for streams, text readers and directories. Each one catches exceptions, logs
 * them through Tracer, and reports failure as 0, null or false instead of throwing. The file and
 * directory lookups either build a child path with GetSubitemPath and check that it exists, or
 * take the first entry matched by a search mask.
 */
namespace Zalbevan
{
   using System;
   using System.IO;

   public static class IoExtensions
   {
      /// <summary>
      /// http://stackoverflow.com/questions/16673399/what-is-the-fastest-way-to-compare-or-hash-a-binary-file
      /// </summary>
      public static ulong GetKnuthHash(this Stream stream)
      {
         // A null stream, or any read error, ends up in the catch and returns 0. That means 0 is
         // also the failure value.
         try
         {
            stream.CheckNullArgument(nameof(stream));

            // Each byte is added to the running value, which is then multiplied by a fixed
            // constant, so both content and byte order change the result.
            var hash = 0x2aaaaaaaaaaaab67ul;

            int dataByte;
            // Reading starts at the stream's current position and advances it to the end, so a
            // second call without rewinding hashes nothing.
            while ((dataByte = stream.ReadByte()) >= 0)
            {
               hash += (ulong)dataByte;
               hash *= 0x2aaaaaaaaaaaab6ful;
            }

            return hash;
         }
         catch (Exception e)
         {
            Tracer.Error(e, "Cannot get Knuth hash");
            return 0;
         }
      }

      /// <summary>
      /// Returns false both at end of input and when the reader is null, because line is then null.
      /// </summary>
      public static bool TryReadLine(this TextReader textReader, out string line)
      {
         try
         {
            line = textReader?.ReadLine();
            return line != null;
         }
         catch (Exception e)
         {
            Tracer.Error(e, "Cannot read line from text reader");
            line = null;
            return false;
         }
      }

      public static bool HasDirectories(this DirectoryInfo directoryInfo)
      {
         try
         {
            // The "== true" comparison treats a null directoryInfo as non-existent.
            if (directoryInfo?.Exists == true)
            {
               foreach (var d in directoryInfo.EnumerateDirectories())
               {
                  return true; // we don't care if there are more or not, first one is enough
               }
            }
            return false;
         }
         catch (Exception e)
         {
            Tracer.Error(e, "Cannot detect directory directories");
            return false;
         }
      }

      public static string GetSubitemPath(this DirectoryInfo directoryInfo, string fileOrDirectoryName)
      {
         try
         {
            // A null directory or name yields null. Path.Combine errors also end in null through
            // the catch.
            return directoryInfo == null || fileOrDirectoryName == null
               ? null
               : Path.Combine(directoryInfo.FullName, fileOrDirectoryName);
         }
         catch (Exception e)
         {
            Tracer.Error(e, "Cannot get subitem path");
            return null;
         }
      }

      public static bool TryGetFileInfo(this DirectoryInfo directoryInfo, string fileName, out FileInfo fileInfo)
      {
         try
         {
            var path = GetSubitemPath(directoryInfo, fileName);
            // A null path from GetSubitemPath makes File.Exists return false, so the warning is
            // logged with an empty path.
            if (File.Exists(path))
            {
               fileInfo = new FileInfo(path);
               return true;
            }
            Tracer.Warning($"File does not exist: '{path}'");
         }
         catch (Exception e)
         {
            Tracer.Error(e, "Cannot get file info");
         }
         fileInfo = null;
         return false;
      }

      public static bool TryGetFileInfo(this DirectoryInfo directoryInfo, string fileNameMask, bool recursively, out FileInfo fileInfo)
      {
         try
         {
            if (directoryInfo?.Exists == true)
            {
               // The mask uses the platform's wildcard matching. With recursively set,
               // subdirectories are searched as well.
               var fileInfos = directoryInfo.EnumerateFiles(fileNameMask, recursively ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);

               // Only the first enumerated match is returned, and enumeration order is not
               // defined, so several matches can give any one of them.
               foreach (var fileInfoSh in fileInfos)
               {
                  fileInfo = fileInfoSh;
                  return true;
               }
            }
         }
         catch (Exception e)
         {
            Tracer.Error(e, "Cannot get file info");
         }
         fileInfo = null;
         return false;
      }

      public static bool TryGetDirectoryInfo(this DirectoryInfo directoryInfo, string directoryName, out DirectoryInfo subDirectoryInfo)
      {
         try
         {
            var path = GetSubitemPath(directoryInfo, directoryName);
            // Mirrors the file lookup: a missing or null path logs a warning and returns false
            // with a null result.
            if (Directory.Exists(path))
            {
               subDirectoryInfo = new DirectoryInfo(path);
               return true;
            }
            Tracer.Warning($"Directory does not exist: '{path}'");
         }
         catch (Exception e)
         {
            Tracer.Error(e, "Cannot get directory info");
         }
         subDirectoryInfo = null;
         return false;
      }

      public static bool TryGetDirectoryInfo(this DirectoryInfo directoryInfo, string directoryNameMask, bool recursively, out DirectoryInfo subDirectoryInfo)
      {
         try
         {
            if (directoryInfo?.Exists == true)
            {
               var directoryInfos = directoryInfo.EnumerateDirectories(directoryNameMask, recursively ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);

               // As with files, the first directory the enumeration yields is returned, even if
               // further directories match the mask.
               foreach (var directoryInfoSh in directoryInfos)
               {
                  subDirectoryInfo = directoryInfoSh;
                  return true;
               }
            }
         }
         catch (Exception e)
         {
            Tracer.Error(e, "Cannot get directory info");
         }
         subDirectoryInfo = null;
         return false;
      }
   }
}
