/*
 * Persists two things under the folder held in fileLocation: pod credentials as JSON encrypted
 * with Windows DPAPI for the current user, and a plain-JSON map from account Guid to chosen
 * directory. When a file is missing or cannot be read back, the readers return a fallback (null
 * credentials or an empty map), so callers never see a parse or decryption exception. The writers
 * overwrite the whole file each time.
 */
using DrasaNia.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace DrasaNia.Facade.Utils
{
    public class DataStore
    {
        /// <summary>
        /// Base folder for both files; it must be set before any method here runs, because every
        /// path is combined from it.
        /// </summary>
        public static string fileLocation;
        const string DATAFILENAME = "data.txt";
        const string DIRECTORIES = "directories.txt";

        /// <summary>
        /// Returns null when the file is absent, or when decoding, decryption or deserialization
        /// throws, for example after a different Windows user or assembly identity wrote the file.
        /// </summary>
        internal static PodCredentials GetCredentials()
        {
            string dataFile = Path.Combine(fileLocation, DATAFILENAME);
            PodCredentials podCredentials = null;
            if (File.Exists(dataFile))
            {
                string dataJson = File.ReadAllText(dataFile);
                try
                {
                    podCredentials = JsonConvert.DeserializeObject<PodCredentials>(Unprotect(dataJson));
                }
                catch (Exception)
                {
                }
            }
            return podCredentials;
        }

        internal static void SaveCredentials(PodCredentials podCredentials)
        {
            string dataFile = Path.Combine(fileLocation, DATAFILENAME);
            string dataJson = JsonConvert.SerializeObject(podCredentials);
            File.WriteAllText(dataFile, Protect(dataJson));
        }

        /// <summary>
        /// Falls back to an empty map when the file is missing or its JSON does not parse.
        /// </summary>
        internal static Dictionary<Guid, string> GetDirectories()
        {
            string dataFile = Path.Combine(fileLocation, DIRECTORIES);
            Dictionary<Guid,string> directories = new Dictionary<Guid, string>();
            if (File.Exists(dataFile))
            {
                string dataJson = File.ReadAllText(dataFile);
                try
                {
                    directories = JsonConvert.DeserializeObject<Dictionary<Guid, string>>(dataJson);
                }
                catch (Exception)
                {
                }
            }
            return directories;
        }

        internal static void SaveDirectories(Dictionary<Guid, string> directories)
        {
            string dataFile = Path.Combine(fileLocation, DIRECTORIES);
            string dataJson = JsonConvert.SerializeObject(directories);
            File.WriteAllText(dataFile, dataJson);
        }

        static string Protect(string str)
        {
            if (string.IsNullOrEmpty(str)) return string.Empty;

            // The executing assembly's full name is used as extra entropy, so Unprotect succeeds
            // only under the same assembly identity and the same Windows user.
            byte[] entropy = Encoding.ASCII.GetBytes(Assembly.GetExecutingAssembly().FullName);
            byte[] toBeProtected = Encoding.UTF8.GetBytes(str);
            string result = Convert.ToBase64String(ProtectedData.Protect(toBeProtected, entropy, DataProtectionScope.CurrentUser));
            return result;
        }

        static string Unprotect(string str)
        {
            // Empty input maps to an empty string, mirroring the shortcut in Protect.
            if (string.IsNullOrEmpty(str)) return string.Empty;

            byte[] encryptedBytes = Convert.FromBase64String(str);
            byte[] entropy = Encoding.ASCII.GetBytes(Assembly.GetExecutingAssembly().FullName);
            string result = Encoding.UTF8.GetString(ProtectedData.Unprotect(encryptedBytes, entropy, DataProtectionScope.CurrentUser));
            return result;
        }
    }
}
