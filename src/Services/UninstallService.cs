/*
 * Uninstalls the application in steps: it removes registry entries, reads back the list of
 * installed file paths from a resource file written at install time, deletes those files while
 * reporting percentage progress, and finally schedules removal of the install folder.
 * ReadFilePathsFromResource must run before DeleteAppFiles, since the deletion loop and the
 * progress maths both use the path array it fills. Progress is counted in one shared static
 * counter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Threading;

namespace BrivoTra.Services {

    class UninstallService {

        private static string[] UninstallFilePaths;

        private static string GetInstallPath() {
            return RegistryService.GetInstallPath();
        }

        /// <summary>
        /// Failures during registry cleanup are only logged, so the uninstall continues.
        /// </summary>
        internal static void DeleteRegistryEntries() {
            try {
                RegistryService.Cleanup();
            } catch (Exception e) {
                Debug.WriteLine("# Uninstall exception: " + e.Message);
            }
        }

        /// <summary>
        /// Returns the names from StateService.ProcessNames that have at least one running
        /// instance.
        /// </summary>
        private static List<string> GetRunningProcesses() {
            List<string> processes = new List<string>();
            foreach (string procName in StateService.ProcessNames) {
                if (Process.GetProcessesByName(procName).Length > 0) {
                    processes.Add(procName);
                }
            }
            return processes;
        }

        /// <summary>
        /// Closes nothing itself; when any listed process runs it only calls the prompt, which
        /// currently just logs.
        /// </summary>
        private static void KillAllProcesses() {
            List<string> processes = GetRunningProcesses();
            if (processes.Count > 0) {
                PromptClosingProcesses();
            }
        }

        private static void PromptClosingProcesses() {
            Debug.WriteLine("# PromptClosingProcesses");
        }

        /// <summary>
        /// Shared by the deletion loop and the watcher callback, and updated with Interlocked
        /// because watcher events arrive on other threads.
        /// </summary>
        private static int NumFilesDeleted = 0;

        /// <summary>
        /// Files that exist are counted only when the watcher reports their deletion; files already
        /// missing are counted here straight away. For example, 3 of 8 paths counted gives 37.5,
        /// rounded up to 38.
        /// </summary>
        internal static void DeleteAppFiles(Action<int> callback) {
            // The watcher is started before any delete so that no deletion event is missed.
            AddFileDeletionHandler(callback);
            if (UninstallFilePaths != null) { 
                foreach (string file in UninstallFilePaths) {
                    try {
                        if (File.Exists(file)) {
                            File.Delete(file);
                        } else {
                            Debug.WriteLine("# could not delete file: " + file);
                            Interlocked.Increment(ref NumFilesDeleted);
                            int progress = (int)Math.Ceiling((double)NumFilesDeleted / UninstallFilePaths.Length * 100.00);
                            callback(progress);
                        }
                    } catch (Exception e) {
                        Debug.WriteLine("# EXPP: " + e.Message);
                    }
                }
            }
        }

        private static void AddFileDeletionHandler(Action<int> callback) {
            FileSystemWatcher watcher = new FileSystemWatcher();
            watcher.Path = GetInstallPath();
            watcher.IncludeSubdirectories = true;
            // Each Deleted event anywhere under the install path, including subfolders, advances
            // the counter and reports progress.
            watcher.Deleted += new FileSystemEventHandler((object s, FileSystemEventArgs e) => {
                Interlocked.Increment(ref NumFilesDeleted);
                int progress = (int)Math.Ceiling((double)NumFilesDeleted / UninstallFilePaths.Length * 100.00);
                callback(progress);
            });
            watcher.EnableRaisingEvents = true;
        }

        internal static void DeleteAppFolder() {
            string installPath = GetInstallPath();
            // The path is wrapped in double quotes in the command line, so a path that itself
            // contains a quote is not used.
            if (installPath != null && installPath.IndexOf('"') < 0) {
                ProcessStartInfo cmdInfo = new ProcessStartInfo();
                cmdInfo.Verb = "runas";
                // choice with default Y and a 6 second timeout acts as a delay before rmdir
                // removes the folder tree quietly.
                cmdInfo.Arguments = @"/C choice /C Y /N /D Y /T 6 & rmdir /s /q """ + installPath + @"""";
                cmdInfo.WindowStyle = ProcessWindowStyle.Hidden;
                cmdInfo.CreateNoWindow = true;
                cmdInfo.FileName = "cmd.exe";
                Process.Start(cmdInfo);
            }   
        }

        private static string ResourceFileName = "uninstaller.resources";

        internal static void WriteFilePathsResource() {
            try {
                IResourceWriter writer = new ResourceWriter(Path.Combine(StateService.LocalInstallPath, ResourceFileName));
                // Stores every path as one comma-joined string under the single key FilePaths.
                string value = String.Join(",", StateService.FilePaths.ToArray());
                writer.AddResource("FilePaths", value);
                writer.Close();
            } catch (Exception e) {
                Debug.WriteLine("# Writing resources file FAILED: " + e.Message);
            }
        }

        internal static int ReadFilePathsFromResource() {
            try {
                string installPath = GetInstallPath();
                IResourceReader reader = new ResourceReader(Path.Combine(installPath, ResourceFileName));
                IDictionaryEnumerator dict = reader.GetEnumerator();
                // Only the FilePaths entry is written, so the array comes from that one value.
                while (dict.MoveNext()) {
                    UninstallFilePaths = dict.Value.ToString().Split(',');
                }
                reader.Close();
            } catch (Exception e) {
                Debug.WriteLine("# could not read resource file: " + e.Message);
            }
            // Returns 0 when the resource could not be read, so callers can tell no paths are
            // known.
            return UninstallFilePaths != null ? UninstallFilePaths.Length : 0;
        }
    }
}
