using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using BrivoTra.Classes.XMLObjects;
using BrivoTra.Services;

namespace BrivoTra.Classes
{
    /// <summary>
    /// Extracts one container. Its parts are the ZIP archives prefix_00.ga, prefix_01.ga, ... in
    /// the install folder, named as XMLService names them; a noextract container has none.
    /// </summary>
    public class GASystem
    {
        #region Fields (4)

        internal static GASystem Instance;

        internal int FileCount = 0;
        internal long realFilesSizes = 0;

        private string InstallPath;

        #endregion Fields

        #region Events (2)

        /// <summary>
        /// The entry's path in the archive and its size once extracted.
        /// </summary>
        internal event Action<string, int> OnFileExtracted;
        internal event Action OnExtractedComplete;

        #endregion Events

        #region Constructors (1)

        /// <summary>
        /// Counts the file entries of all the parts, and their size once extracted.
        /// </summary>
        public GASystem(string installPath, string prefix)
        {
            InstallPath = installPath;

            foreach (string part in GetPartFiles(prefix))
            {
                using (ZipArchive archive = ZipFile.OpenRead(part))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (IsFolder(entry)) continue;
                        FileCount++;
                        realFilesSizes += entry.Length;
                    }
                }
            }
        }

        #endregion Constructors

        #region Methods (3)

        /// <summary>
        /// Writes every file of every part under the install folder and records it for the
        /// uninstaller. A file that can't be written is reported and left out. Each part is deleted
        /// once extracted, unless its XO_ContainerPart is kept after extraction.
        /// </summary>
        internal void ExtractArchive(XO_ContainerBox box)
        {
            foreach (string part in GetPartFiles(box._Prefix))
            {
                string partName = Path.GetFileName(part);
                using (ZipArchive archive = ZipFile.OpenRead(part))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (IsFolder(entry)) continue;
                        string file = Path.GetFullPath(Path.Combine(InstallPath, entry.FullName));
                        try
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(file));
                            entry.ExtractToFile(file, true);
                        }
                        catch (IOException e)
                        {
                            if (StateService.TrackingEnabled) TrackingService.ExtractError(e, partName, entry.FullName);
                            continue;
                        }
                        StateService.FilePaths.Add(file);
                        OnFileExtracted?.Invoke(entry.FullName, (int)entry.Length);
                    }
                }

                if (!ResourceService.ClientContainerParts.Exists(p => p.Filename == partName && p.KeepAfterExtract))
                {
                    File.Delete(part);
                }
            }

            OnExtractedComplete?.Invoke();
        }

        /// <summary>
        /// prefix_00.ga, prefix_01.ga, ... as long as the next one is there.
        /// </summary>
        private List<string> GetPartFiles(string prefix)
        {
            List<string> parts = new List<string>();
            for (int i = 0; ; i++)
            {
                string part = Path.Combine(InstallPath, prefix + "_" + (i <= 9 ? "0" + i : i.ToString()) + ".ga");
                if (!File.Exists(part)) return parts;
                parts.Add(part);
            }
        }

        /// <summary>
        /// A folder entry has a path that ends in a separator and so no name.
        /// </summary>
        private static bool IsFolder(ZipArchiveEntry entry)
        {
            return entry.Name == "";
        }

        #endregion Methods
    }
}
