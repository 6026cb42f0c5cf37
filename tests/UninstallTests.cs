/*
 * Runs the uninstall steps end to end on a temp folder. It records the folder under the uninstall
 * registry key and writes uninstaller.resources with a FilePaths entry of three comma-separated
 * paths. Then it reads that list, deletes the files and removes the key. One listed file never
 * exists, so three paths are read while only two files are there to delete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Threading;
using BrivoTra.Services;
using Microsoft.Win32;
using Xunit;

namespace BrivoTra.Tests
{
    public class UninstallTests
    {
        /// <summary>
        /// The steps of UninstallWindow.UninstallApp, on a folder that CreateUninstaller recorded.
        /// </summary>
        [Fact]
        public void UninstallDeletesTheListedFilesAndRemovesTheUninstallKey()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string game = Path.Combine(folder, "game.exe");
            string data = Path.Combine(folder, "data.bin");
            string missing = Path.Combine(folder, "gone.txt");
            File.WriteAllText(game, "game");
            File.WriteAllText(data, "data");

            RegistryService.SetKeyValues(RegistryService.UninstallRootKey, new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("LocalInstallPath", folder)
            });
            using (ResourceWriter writer = new ResourceWriter(Path.Combine(folder, "uninstaller.resources")))
            {
                writer.AddResource("FilePaths", String.Join(",", game, data, missing));
            }

            // The returned count includes the path of the file that was never created.
            Assert.Equal(3, UninstallService.ReadFilePathsFromResource());

            ManualResetEventSlim complete = new ManualResetEventSlim();
            // The callback sets the event once the reported percent reaches 100, and the test
            // waits on that for at most 20 seconds.
            UninstallService.DeleteAppFiles(percent => { if (percent >= 100) complete.Set(); });

            Assert.True(complete.Wait(TimeSpan.FromSeconds(20)));
            Assert.False(File.Exists(game));
            Assert.False(File.Exists(data));

            UninstallService.DeleteRegistryEntries();
            // Once the entries are removed, the key UninstallRootKey + "BrivoTra" under
            // LocalMachine can no longer be opened.
            Assert.Null(Registry.LocalMachine.OpenSubKey(RegistryService.UninstallRootKey + "BrivoTra"));
        }
    }
}
