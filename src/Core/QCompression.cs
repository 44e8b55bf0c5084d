/*
 * Writes files into a new zip under their bare names, tests for an entry, extracts all entries to
 * a folder, and copies the first entry of a zipped stream into memory. Every read goes through
 * OpenArchive. OpenArchive closes the stream when its data is not a zip, because no archive then
 * exists to own it.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;

namespace RalnoTo.Questor.Core
{
    /// <summary>
    /// Zip archives: a project file, and the compressed images of its databases. Reading a file that is not
    /// a zip raises an ApplicationException whose message holds "Not a Zip archive".
    /// </summary>
    public static class QCompression
    {
        public static void AddFiles(string zipFileName, ICollection fileNames)
        {
            // FileMode.Create truncates an existing zip file rather than adding to it.
            using (FileStream zipStream = new FileStream(zipFileName, FileMode.Create, FileAccess.ReadWrite))
            {
                AddFiles(zipStream, fileNames);
            }
        }

        public static void AddFiles(Stream zipStream, ICollection fileNames)
        {
            // leaveOpen is true, so the caller's stream stays open afterwards; the zip's central
            // directory is written only when the archive is disposed at the end of this using
            // block.
            using (ZipArchive archive = new ZipArchive(zipStream, ZipArchiveMode.Create, true))
            {
                foreach (string fileName in fileNames)
                {
                    // Entries take the file name without its folder, so two inputs with the same
                    // name in different folders give two entries with the same name.
                    using (Stream entry = archive.CreateEntry(Path.GetFileName(fileName)).Open())
                    using (FileStream input = File.OpenRead(fileName))
                    {
                        input.CopyTo(entry);
                    }
                }
            }
        }

        public static bool FileExists(string zipFileName, string entryName)
        {
            // The archive owns the file stream here (leaveOpen false), so disposing the archive
            // closes the file.
            using (ZipArchive archive = OpenArchive(File.OpenRead(zipFileName), zipFileName))
            {
                return archive.GetEntry(entryName) != null;
            }
        }

        public static void ExtractAllFiles(string zipFileName, string targetDirectory)
        {
            using (ZipArchive archive = OpenArchive(File.OpenRead(zipFileName), zipFileName))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // entry.Name drops any folder part, so nested entries land flat in the target
                    // folder, and entries with the same name overwrite each other because
                    // overwrite is true.
                    entry.ExtractToFile(Path.Combine(targetDirectory, entry.Name), true);
                }
            }
        }

        /// <summary>
        /// The content of the first entry of a zip held in a stream, or null when it has none.
        /// </summary>
        public static Stream ExtractFirstFile(Stream zipStream)
        {
            // The archive is opened without leaveOpen, so disposing it also closes the caller's
            // zipStream; the entry is therefore copied into memory so that the result outlives
            // both.
            using (ZipArchive archive = OpenArchive(zipStream, "stream"))
            {
                if (archive.Entries.Count == 0)
                {
                    return null;
                }
                MemoryStream content = new MemoryStream();
                using (Stream entry = archive.Entries[0].Open())
                {
                    entry.CopyTo(content);
                }
                // Rewound so that the caller reads the content from its start.
                content.Position = 0;
                return content;
            }
        }

        private static ZipArchive OpenArchive(Stream stream, string name)
        {
            try
            {
                return new ZipArchive(stream, ZipArchiveMode.Read);
            }
            catch (InvalidDataException ex)
            {
                // The stream is closed here because no archive was created to take ownership of
                // it.
                stream.Close();
                throw new ApplicationException("Not a Zip archive: " + name, ex);
            }
        }
    }
}
