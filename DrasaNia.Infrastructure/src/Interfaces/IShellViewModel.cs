/*
 * The shell contract handed to every BaseViewModel, giving the file manager, data directory,
 * read-only settings and logger, plus one save call for settings.
 */
using DrasaNia.Log4netLoggerService;

namespace DrasaNia.Infrastructure.Interfaces
{
    public interface IShellViewModel
    {
        IFilesManager FilesManager { get; set; }
        string ApplicationDataDirectory { get; set; }
        IApplicationData ApplicationData { get; }
        ILoggerService LoggerService { get; }
        void SaveApplicationData();
    }
}
