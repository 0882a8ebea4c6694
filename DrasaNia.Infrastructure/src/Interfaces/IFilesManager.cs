/*
 * A contract for file operations (path checks, saving a stream, creating directories, comparing
 * file length, deleting), each reporting its outcome as bool.
 */
using System.IO;

namespace DrasaNia.Infrastructure.Interfaces
{
    public interface IFilesManager
    {
        bool CheckPath(string path);
        bool SaveFile(Stream stream, string filePath);
        bool CreateDirectory(string directoryPath);
        bool CheckFileLength(string filePath, long fileLength);
        bool DeleteFile(string filePath);
    }
}
