/*
 * Reads and writes string values in a subkey named by Resources.GameKey under HKEY_LOCAL_MACHINE,
 * placed below either a software root or the Windows uninstall root. GetRootKey opens that subkey
 * for writing, or creates it if it is missing, and GetInstallPath and SetKeyValues both go through
 * it. Cleanup deletes the game subkey and everything below it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Win32;
using BrivoTra.Classes;
using BrivoTra.Properties;

namespace BrivoTra.Services {
    public static class RegistryService {
        #region Fields (3) 

        /// <summary>
        /// Cached after the first successful read; later calls return it without reading the
        /// registry again.
        /// </summary>
        private static string InstallPath;
        internal static string SoftwareRootKey = @"Software\talmenia\Downloader\";
        internal static string UninstallRootKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        #endregion Fields 

        #region Methods (5) 

        /// <summary>
        /// Reads LocalInstallPath from the uninstall subkey. If the value is missing the cast
        /// yields null, so the next call reads the registry again.
        /// </summary>
        internal static string GetInstallPath()
        {
            if (InstallPath == null) {
                RegistryKey rootKey = GetRootKey(UninstallRootKey);
                InstallPath = (string)rootKey.GetValue("LocalInstallPath");
                rootKey.Close();
            }

            return InstallPath;
        }

        private static RegistryKey GetRootKey(string RootKey)
        {
            // Opens the subkey with write access, or creates it when OpenSubKey returns null. Both
            // need rights to write under HKEY_LOCAL_MACHINE.
            return Registry.LocalMachine.OpenSubKey(RootKey + Resources.GameKey, true) ?? Registry.LocalMachine.CreateSubKey(RootKey + Resources.GameKey);
        }

        private static RegistryKey GetRootKey() {
            return GetSoftwareRootKey();            
        }

        private static RegistryKey GetUninstallRootKey() {
            return GetRootKey(UninstallRootKey);
        }

        private static RegistryKey GetSoftwareRootKey() {
            return GetRootKey(SoftwareRootKey);
        }

        #region Public methods
        /// <summary>
        /// Deletes the game subkey and all its children. Any failure, including a missing subkey or
        /// root, is only written to debug output, and the root key is closed either way.
        /// </summary>
        internal static void Cleanup(string RootKey)
        {
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(RootKey, true);
            try {
                regKey.DeleteSubKey(Resources.GameKey, true);
            }
            catch (Exception ex) {
                Debug.WriteLine("# Error while deleting key: " + ex.Message);
            }
            finally {
                regKey?.Close();
            }
        }

        internal static void Cleanup()
        {
            Cleanup(UninstallRootKey);
        }

        /// <summary>
        /// Writes each pair as a string value into the game subkey under RootKey, creating the
        /// subkey if needed. An existing value of the same name is overwritten.
        /// </summary>
        internal static void SetKeyValues(string RootKey, List<KeyValuePair<string, string>> KeyValues)
        {
            RegistryKey key = GetRootKey(RootKey);
            foreach (KeyValuePair<string, string> entry in KeyValues)
            {
                key.SetValue(entry.Key, entry.Value);
            }
            key.Close();
        }
        #endregion

        #endregion Methods 
    }
}
