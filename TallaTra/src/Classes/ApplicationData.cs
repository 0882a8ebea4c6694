using DrasaNia.Infrastructure.Interfaces;

namespace DrasaNia.Windows.Classes
{
    /// <summary>
    /// The user's settings, kept by ShellViewModel in the application data folder.
    /// </summary>
    public class ApplicationData : IApplicationData
    {
        public string LocalLogin { get; set; }
        public string LocalPassword { get; set; }
        // One of MainViewModel's language codes.
        public string Language { get; set; } = "NL";
        public bool AutoStart { get; set; }
        public bool IsDebugMode { get; set; }
        public bool HasBeenUpdated { get; set; }
    }
}
