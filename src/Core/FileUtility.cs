/*
 * Creates a uniquely named folder under the system temp path, named by a GUID in "N" form (32 hex
 * digits, no hyphens). It also deletes such a folder with all its contents, and does nothing if
 * the folder is already gone.
 */
using System;
using System.IO;

namespace RalnoTo.Questor.Core
{
    public static class FileUtility
    {
        public static string CreateTempDirectory()
        {
            string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            return directory;
        }

        public static void DeleteTempDirectory(string directory)
        {
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, true);
            }
        }
    }
}
