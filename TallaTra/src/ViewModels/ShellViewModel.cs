/*
 * The constructor sets things up in order. The folder comes first, since the settings file and the
 * Logs folder sit inside it. Then come the settings, whose IsDebugMode the new logger takes, and
 * last the static ApplicationHelper.loggerService, so helper code logs to the same place.
 */
using System;
using System.IO;
using DrasaNia.Infrastructure.Interfaces;
using DrasaNia.Log4netLoggerService;
using DrasaNia.Windows.Classes;
using Newtonsoft.Json;
using TallaTra.Utils;

namespace DrasaNia.Windows.ViewModels
{
    /// <summary>
    /// What the screens share: the per-user application data folder, the settings saved there,
    /// the logger writing under it, and the files manager.
    /// </summary>
    public class ShellViewModel : IShellViewModel
    {
        private const string APPLICATION_DATA_FILE = "settings.json";

        public ShellViewModel(IFilesManager filesManager)
        {
            FilesManager = filesManager;
            // CreateDirectory also returns an existing folder, so this works on every start.
            ApplicationDataDirectory = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TallaTra")).FullName;
            string file = Path.Combine(ApplicationDataDirectory, APPLICATION_DATA_FILE);
            // With no settings file the defaults apply, such as language NL, and nothing is
            // written until SaveApplicationData.
            ApplicationData = File.Exists(file) ? JsonConvert.DeserializeObject<ApplicationData>(File.ReadAllText(file)) : new ApplicationData();
            LoggerService = new Logger4NetService(Path.Combine(ApplicationDataDirectory, "Logs")) { DebugMode = ApplicationData.IsDebugMode };
            ApplicationHelper.loggerService = LoggerService;
        }

        public IFilesManager FilesManager { get; set; }
        public string ApplicationDataDirectory { get; set; }
        public IApplicationData ApplicationData { get; }
        public ILoggerService LoggerService { get; }

        public void SaveApplicationData()
        {
            // Overwrites the whole file with every property of the current settings.
            File.WriteAllText(Path.Combine(ApplicationDataDirectory, APPLICATION_DATA_FILE), JsonConvert.SerializeObject(ApplicationData, Formatting.Indented));
        }
    }
}
