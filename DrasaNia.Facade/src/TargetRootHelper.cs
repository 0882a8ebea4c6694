/*
 * Keeps each account's chosen target root in a static map that is loaded lazily from DataStore on
 * first use and shared by reads and updates. Every update writes the whole map back and rechecks
 * the path through the static files manager.
 */
using DrasaNia.Infrastructure.Interfaces;
using System;
using DrasaNia.Models;
using System.Collections.Generic;

namespace DrasaNia.Facade.Utils
{
    public static class TargetRootHelper
    {
        static Dictionary<Guid, string> directories;
        public static IFilesManager _filesManager;
        public static void UpdateTargetRoot(this DalriliaAccount account,string value)
        {
            account.StoredTargetRoot = value;
            if (directories == null) directories = DataStore.GetDirectories();
            // Net effect of the three checks: an empty value removes the account's entry, and any
            // other value adds or replaces it.
            if(!directories.ContainsKey(account.Guid) && !string.IsNullOrEmpty(value))
            {
                directories.Add(account.Guid, value);
            }
            if (directories.ContainsKey(account.Guid) && string.IsNullOrEmpty(value))
            {
                directories.Remove(account.Guid);
            }
            if (directories.ContainsKey(account.Guid) && !string.IsNullOrEmpty(value))
            {
                directories[account.Guid] = value;
            }
            DataStore.SaveDirectories(directories);
            try
            {
                // Any exception from the check, including one from an unassigned manager, marks
                // the root invalid instead of propagating.
                account.IsValidTargetRoot = _filesManager.CheckPath(account.TargetRoot);
            }
            catch (Exception)
            {
                account.IsValidTargetRoot = false;
            }
        }

        /// <summary>
        /// A Guid with no saved entry gives an empty string.
        /// </summary>
        public static string GetTargetRoot(Guid guid)
        {
            if (directories == null) directories = DataStore.GetDirectories();
            var result = string.Empty;
            if (directories.ContainsKey(guid))
            {
                result = directories[guid];
            }
            return result;
        }
    }
}
