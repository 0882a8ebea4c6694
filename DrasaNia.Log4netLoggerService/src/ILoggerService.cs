/*
 * Logging contract for exception, error, information and debug messages.
 */
using System;

namespace DrasaNia.Log4netLoggerService
{
    public interface ILoggerService
    {
        /// <summary>
        /// Logger4NetService drops LogDebug messages while this is false.
        /// </summary>
        bool DebugMode { get; set; }
        void LogException(Exception exception);
        void LogException(string message);
        void LogInfo(string message);
        void LogDebug(string message);
    }
}
