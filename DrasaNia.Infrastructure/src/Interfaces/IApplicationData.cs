/*
 * A single read-write contract for application settings: local login and password, language, and
 * auto-start, debug-mode and updated flags.
 */
namespace DrasaNia.Infrastructure.Interfaces
{
    public interface IApplicationData
    {
        string LocalLogin { get; set; }
        string LocalPassword { get; set; }
        string Language { get; set; }
        bool AutoStart { get; set; }
        bool IsDebugMode { get; set; }
        bool HasBeenUpdated { get; set; }
    }
}
