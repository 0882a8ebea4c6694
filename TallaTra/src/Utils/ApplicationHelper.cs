/*
 * Registers or removes this program in the current user's Run registry key so that Windows starts
 * it at logon, and runs an external updater.exe that sits next to the entry assembly. The registry
 * methods log and swallow exceptions, then read the key again, so they report the state found in
 * the registry rather than whether the write worked. The two update methods start the updater with
 * different arguments, block until it exits and treat exit code 0 as the positive result. All
 * logging goes through the static loggerService, which has to be assigned before any method here
 * runs.
 */
using DrasaNia.Log4netLoggerService;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace TallaTra.Utils
{
    //Helper for starting the application at logon and for updating operations for this application
    public class ApplicationHelper
    {
        /// <summary>
        /// Shared by every static method and never assigned in this class, so it must be set by the
        /// caller first; otherwise even the catch blocks fail when they try to log.
        /// </summary>
        public static ILoggerService loggerService;
        /// <summary>
        /// Name of the value created under the Run key; its data is the full path of the
        /// executable.
        /// </summary>
        private const string APP_REG_STARTUP_KEY = @"DrasaNia";
        private const string REG_STARTUP_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// Four-part version taken from the executing assembly's metadata.
        /// </summary>
        public static string ApplicationVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public static bool StartupKeyExists
        {
            get
            {
                // The key is opened writable although it is only read; the result says whether the
                // named value exists, whatever path it holds.
                using (var key = Registry.CurrentUser.OpenSubKey(REG_STARTUP_PATH, true))
                    return key.GetValue(APP_REG_STARTUP_KEY) != null;
            }
        }

        public static bool AddToRegistry()
        {
            try
            {

                // The file name comes from the executing assembly's name while the folder comes
                // from the entry assembly, so the path points at this program only when both share
                // a directory and the exe carries the assembly's name.
                string exeName = Assembly.GetExecutingAssembly().GetName().Name + ".exe";

                string exePath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), exeName);

                using (RegistryKey rkApp = Registry.CurrentUser.OpenSubKey(REG_STARTUP_PATH, true))
                    // Add the value in the registry so that the application runs at startup
                    rkApp.SetValue(APP_REG_STARTUP_KEY, exePath);
                loggerService.LogInfo($"Add to the registry {APP_REG_STARTUP_KEY} {exePath}");
            }
            catch (Exception ex)
            {
                loggerService.LogException(ex);
            }
            // True whenever the value is present after the attempt, including when it already
            // existed and this write threw.
            return StartupKeyExists;
        }
        public static bool RemoveFromRegistry()
        {
            try
            {
                // Deletes only when the value is present, so calling this with nothing registered
                // just returns false.
                using (var rkApp = Registry.CurrentUser.OpenSubKey(REG_STARTUP_PATH, true))
                    if (rkApp.GetValue(APP_REG_STARTUP_KEY) != null)
                    {
                        rkApp.DeleteValue(APP_REG_STARTUP_KEY);
                        loggerService.LogInfo($"Delete from to the registry {APP_REG_STARTUP_KEY}");
                    }
            }
            catch (Exception ex)
            {
                loggerService.LogException(ex);
            }
            // False once the value is gone; if the delete threw, the value remains and this
            // returns true.
            return StartupKeyExists;
        }

        public static bool CheckForUpdate()
        {
            
            // The updater is expected in the entry assembly's folder; if it is missing, both
            // update methods log and return false without starting anything.
            string updaterPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "updater.exe");
            // Configure the process using the StartInfo properties.
            ProcessStartInfo startInfo = new ProcessStartInfo();

            startInfo.FileName = updaterPath;
            if (!File.Exists(startInfo.FileName))
            {
                loggerService.LogInfo($"Unable to find updater {startInfo.FileName}");
                return false;
            }
            // Asks the updater only to check; its answer comes back through the exit code.
            startInfo.Arguments = "/justcheck";
            Process UpdaterProcess = new Process { StartInfo = startInfo, EnableRaisingEvents = true };
            UpdaterProcess.Exited += new EventHandler((sender, e) =>
            {
            });

            UpdaterProcess.Start();
            
            // Blocks the calling thread until the updater process ends, so the exit code can be
            // read.
            UpdaterProcess.WaitForExit();
            // Retrieve the app's exit code
            int ExitCode = UpdaterProcess.ExitCode;
            UpdaterProcess.Close();
            UpdaterProcess.Dispose();
            if (ExitCode == 0)
            {
                loggerService.LogDebug($"There is an update {ExitCode}");

            }
            else
            {
                loggerService.LogDebug($"No update {ExitCode}");
            }
            // Exit code 0 is read as "an update is available"; any other code is treated as no
            // update.
            return ExitCode == 0;
        } 
        
        public static bool ProcessToUpdate()
        {
            string updaterPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "updater.exe");
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = updaterPath;
            if (!File.Exists(startInfo.FileName))
            {
                loggerService.LogInfo($"Unable to find updater {startInfo.FileName}");
                return false;
            }
                // Runs the updater silently; the same wait and exit-code rule applies, with 0
                // taken as a finished update.
                startInfo.Arguments = "/silentall -nofreqcheck";
            Process UpdaterProcess = new Process { StartInfo = startInfo };

            // Start the updater process.
            loggerService.LogInfo($"Start updating process {startInfo.FileName}");
            UpdaterProcess.Start();
            // Wait for the updater application to finish.
            UpdaterProcess.WaitForExit();
            // Retrieve the app's exit code
            int ExitCode = UpdaterProcess.ExitCode;
            UpdaterProcess.Close();
            UpdaterProcess.Dispose();
            if (ExitCode == 0)
            {
                loggerService.LogInfo($"Application has been updated {ExitCode}");
            }
            else
            {
                loggerService.LogInfo($"Application has not been updated {ExitCode}");
            }
            return ExitCode == 0;
        }

    
    }
}
