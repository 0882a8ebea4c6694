/*
 * Each write goes through Try, which turns any exception into false; CheckPath and CheckFileLength
 * only read, without Try.
 */
using System;
using System.IO;
using DrasaNia.Infrastructure.Interfaces;

namespace DrasaNia.Windows.Classes
{
    /// <summary>
    /// The file system behind IFilesManager; every failure is reported as false.
    /// </summary>
    public class FilesManager : IFilesManager
    {
        /// <summary>
        /// False for a missing folder, for a path naming a file, or for null.
        /// </summary>
        public bool CheckPath(string path)
        {
            return Directory.Exists(path);
        }

        public bool SaveFile(Stream stream, string filePath)
        {
            return Try(() =>
            {
                // File.Create replaces an existing file; the stream is read from its current
                // position and left open for the caller.
                using (var file = File.Create(filePath)) stream.CopyTo(file);
            });
        }

        public bool CreateDirectory(string directoryPath)
        {
            // Also true when the folder already exists.
            return Try(() => Directory.CreateDirectory(directoryPath));
        }

        public bool CheckFileLength(string filePath, long fileLength)
        {
            return File.Exists(filePath) && new FileInfo(filePath).Length == fileLength;
        }

        public bool DeleteFile(string filePath)
        {
            return Try(() => File.Delete(filePath));
        }

        private static bool Try(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
