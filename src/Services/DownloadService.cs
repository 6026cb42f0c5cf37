/*
 * Downloads a client's container parts and then extracts its container boxes. Init collects the
 * remote and local sizes that Start relies on. Start sorts the parts by offset, marks finished
 * ones complete and queues the rest, then runs up to MaxDownloadThreads downloads, each on its own
 * thread. Every finished part passes through Downloader_OnComplete, which starts the next queued
 * part; once the completed count equals the number of parts, it totals the files in each box and
 * starts extraction box by box. Progress, speed and time estimates go to the main window and, when
 * tracking is on, to TrackingService, and all counters are static fields shared with StateService.
 */
using BrivoTra.Classes;
using BrivoTra.Classes.XMLObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Forms;

namespace BrivoTra.Services {
    public static class DownloadService {
        /// <summary>
        /// Set true by Start, and false once every part has been counted complete.
        /// </summary>
        internal static bool IsDownloading = false;
        /// <summary>
        /// True once an extraction has been set up, and false when the last container box reports
        /// completion.
        /// </summary>
        internal static bool IsExtracting = false;
        private static double DownloadSpeed = 0;
        static DateTime DownloadStarted;
        static TimeSpan ElapsedTime;
        static TimeSpan EstimatedTime;
        static string FilePaths;
        #region "Misc"
        /// <summary>
        /// Count of distinct part filenames handled by Downloader_OnComplete; reaching
        /// ClientContainerParts.Count starts extraction.
        /// </summary>
        private static int CompletedParts = 0;       
        static int AFileCount = 0;
        static int AFilesExtracted = 0;
        static int AExtractPercent = 0;
        /// <summary>
        /// Bytes still to fetch in this session: it starts as the total needed minus what is
        /// already on disk, falls with each progress report, and is the numerator of the time
        /// estimate.
        /// </summary>
        static long ActualNeededBytes = 0;
        /// <summary>
        /// Bytes received since Start; divided by the elapsed time, it gives the rate used for the
        /// estimate.
        /// </summary>
        static long ActualDownloadedBytes = 0;
        static long AExtractedSize = 0;
        static List<GASystem> GAInstances = new List<GASystem>(32);
        /// <summary>
        /// File count over all container boxes, used as the denominator of the extraction percent.
        /// </summary>
        static int AllFilesTogether = 0;
        static List<XO_ContainerPart> OrderedContainerParts = new List<XO_ContainerPart>();
        /// <summary>
        /// Parts still to fetch. They are taken from the front, so they start in offset order.
        /// </summary>
        static List<XO_ContainerPart> ToDownloadContainerParts = new List<XO_ContainerPart>();
        /// <summary>
        /// Stays -1 until Start has sorted and queued the parts, so completions reported during
        /// that loop neither free a slot nor start a new download.
        /// </summary>
        static int CurrentDownloadThreads = -1;
        static int numFiles = 0;
        /// <summary>
        /// Count of boxes that have finished extracting, checked against
        /// ClientContainerBoxes.Count.
        /// </summary>
        static int numBoxes = 0;
        #endregion
        /// <summary>
        /// Filenames already handled by Downloader_OnComplete. This keeps a part from being counted
        /// twice, and Resume skips parts listed here.
        /// </summary>
        static List<string> Completed = new List<string>();
        #region "Public Funcs"
        /// <summary>
        /// Recomputes the size totals, then sets the remaining count to the full total and
        /// ActualNeededBytes to what is not yet on disk; for example, 500 MB needed with 200 MB
        /// present leaves 300 MB to fetch.
        /// </summary>
        public static void Init(bool FromResume = false)
        {
            CollectContentLengths();
            StateService.RemainingBytesToDownload = StateService.TotalBytesNeedToDownload;
            ActualNeededBytes = StateService.TotalBytesNeedToDownload - StateService.DownloadedBytes;
        }
        internal static void ShowError()
        {
            StateService.MainWindow.ShowError();
        }
        internal static void Start()
        {
            // Start time for the elapsed-time, speed and estimate figures in
            // Downloader_OnProgress.
            DownloadStarted = DateTime.Now;

            UtilService.CreateDirectoryRecursively(StateService.LocalInstallPath);

            if (StateService.TrackingEnabled) TrackingService.DownloadStart();

            IsDownloading = true;

            // Sorts a new list holding the same parts, so the order of the list in ResourceService
            // is left as it was.
            OrderedContainerParts = new List<XO_ContainerPart>(ResourceService.ClientContainerParts);
            OrderedContainerParts.Sort((XO_ContainerPart a, XO_ContainerPart b) => {

                return a.Offset.CompareTo(b.Offset);
            });

            foreach (XO_ContainerPart part in OrderedContainerParts)
            {

                // Parts already extracted count as complete without any download.
                if (!part.AlreadyExtracted) {

                    // For parts whose names contain neither .exe nor .bin, an existing file at
                    // nPath under the install folder means the part is done. Trailing backslashes
                    // are trimmed from nPath so the separator is not doubled, and
                    // EnsureInsideInstallPath throws if the combined path resolves outside the
                    // install folder.
                    if (!part.Filename.Contains(".exe") && !part.Filename.Contains(".bin")) {
                        string _path = part.nPath.TrimEnd('\\');
                        string filePath = EnsureInsideInstallPath(StateService.LocalInstallPath + Path.DirectorySeparatorChar + _path + Path.DirectorySeparatorChar + part.Filename);
                        if (File.Exists(filePath)) {
                            Downloader_OnComplete(part);
                            continue;
                        }

                    }

                    // A local file whose length equals the remote length is complete; otherwise
                    // the part joins the download queue.
                    if (part.LocalContentLength == part.RemoteContentLength) {

                        Downloader_OnComplete(part);
                    }
                    else {
                        ToDownloadContainerParts.Add(part);
                    }

                } else {
                    Downloader_OnComplete(part);
                }
            }
            // Starts up to MaxDownloadThreads queued parts, each on its own thread. Later parts
            // start one at a time from NextDownloadThread as running parts complete.
            CurrentDownloadThreads = 0;
            for (int i = 0; i < StateService.MaxDownloadThreads; i++) {
                CurrentDownloadThreads++;
                if (ToDownloadContainerParts.Count > 0) {
                    XO_ContainerPart part = ToDownloadContainerParts[0];
                    ToDownloadContainerParts.Remove(part);
                    SetupDownloader(part);
                }
            }

        }

        #region Unpack
        /// <summary>
        /// Hands one container box to the current GASystem instance for extraction and marks
        /// extraction as running.
        /// </summary>
        private static void SetupExtractor(XO_ContainerBox bbox)
        {
            _SetupExtractor(bbox);
            IsExtracting = true;
        }

        private static void _SetupExtractor(XO_ContainerBox bBox)
        {
            GASystem.Instance.ExtractArchive(bBox);
        }

        /// <summary>
        /// Reports the end of extraction to tracking, with the count and total size of the files
        /// extracted so far.
        /// </summary>
        internal static void ExtractionStopped()
        {
            if(StateService.TrackingEnabled) TrackingService.ExtractStop(AFilesExtracted, AExtractedSize, true);
        }

        internal static void DownloadStopped()
        {
            if (StateService.TrackingEnabled) TrackingService.DownloadStop();
        }
        #endregion

        /// <summary>
        /// Runs once per finished box. When every box has reported, it stops extraction tracking,
        /// clears IsExtracting and notifies the main window.
        /// </summary>
        private static void Gas_OnExtractedComplete()
        {
            numBoxes++;
            if (numBoxes == ResourceService.ClientContainerBoxes.Count) {
                ExtractionStopped();            
                IsExtracting = false;
                StateService.MainWindow.OnExtractComplete();               
            }
            
        }

        /// <summary>
        /// Counts each extracted file and adds its size. The percent shown is computed by
        /// CalculatePercent from the files done and AllFilesTogether.
        /// </summary>
        private static void Gas_OnFileExtracted(string file, int filesize)
        {
            AFilesExtracted++;
            AExtractedSize += filesize;

            AExtractPercent = UtilService.CalculatePercent(AFilesExtracted, AllFilesTogether);

            StateService.MainWindow.OnFileExtracted(file, AExtractPercent);
            if (StateService.TrackingEnabled) TrackingService.ExtractProgress(AFilesExtracted, filesize);
        }

        /// <summary>
        /// The thread is stored on the part so that Pause and Downloader_OnComplete can abort it.
        /// </summary>
        private static void SetupDownloader(XO_ContainerPart part)
        {
            part.DownloadThread = new Thread(() => _SetupDownloader(part));
            part.DownloadThread.Start();
        }

        /// <summary>
        /// Runs on the part's own thread. It builds a downloader for the part, wires its progress,
        /// completion and error events to this class, and then starts the transfer.
        /// </summary>
        private static void _SetupDownloader(XO_ContainerPart part)
        {
            part.Downloader = new ResumableDownloader(part);
            part.Downloader.OnProgress += Downloader_OnProgress;
            part.Downloader.OnComplete += Downloader_OnComplete;
            part.Downloader.OnError += Downloader_OnError;
            part.Downloader.Download();
        }

        /// <summary>
        /// Passes a downloader error to tracking and to the main window, along with the flag saying
        /// whether it is fatal.
        /// </summary>
        private static void Downloader_OnError(string Error, bool Fatal, Exception error, XO_ContainerPart part)
        {
            if (StateService.TrackingEnabled) TrackingService.DownloadError(error, part);
            StateService.MainWindow.OnDownloadError(Error, Fatal);
        }

        /// <summary>
        /// Synchronized, so parts finishing on different threads update the shared counters, list
        /// and queue one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void Downloader_OnComplete(XO_ContainerPart Part)
        {
            // Also called from Start for parts that are already present, so a filename seen before
            // is ignored.
            if (Completed.Contains(Part.Filename)) return;          
            Completed.Add(Part.Filename);
            CompletedParts++;
            
            if (CurrentDownloadThreads != -1) {
                CurrentDownloadThreads--;
            }
            // The last part to complete triggers extraction.
            if (CompletedParts == ResourceService.ClientContainerParts.Count) {
                IsDownloading = false;
                StateService.MainWindow.OnAllDownloadsComplete();
                // First pass: opens each box's archive only to sum file counts and real sizes for
                // the progress total and tracking, then drops the instance.
                long realsize = 0;              
                foreach (XO_ContainerBox container in ResourceService.ClientContainerBoxes) {
                    GASystem.Instance = new GASystem(StateService.LocalInstallPath, container._Prefix);
                    numFiles += GASystem.Instance.FileCount;
                    realsize += GASystem.Instance.realFilesSizes;
                    GASystem.Instance = null;
                }
                AllFilesTogether = numFiles;
                StateService.MainWindow.OnFileExtractStart(numFiles);
                if (StateService.TrackingEnabled) TrackingService.ExtractStart(numFiles, realsize);
                

                // Second pass: each box gets a fresh GASystem wired to this class's extraction
                // events, which starts that box's extraction. The static slot is cleared
                // afterwards, so the next box gets its own instance.
                foreach (XO_ContainerBox bbox in ResourceService.ClientContainerBoxes) {

                    if (GASystem.Instance == null) {
                        GASystem.Instance = new GASystem(StateService.LocalInstallPath, bbox._Prefix);
                        GASystem.Instance.OnFileExtracted += Gas_OnFileExtracted;
                        GASystem.Instance.OnExtractedComplete += Gas_OnExtractedComplete;
                        AFileCount += GASystem.Instance.FileCount;
                    }

                    SetupExtractor(bbox);
                    GASystem.Instance = null;
                }                
            } else if (CurrentDownloadThreads != -1) {
                NextDownloadThread();
            }
            // Ends the finished part's thread. Any exception is swallowed, including the one
            // raised for a part that never had a thread.
            try {
				Part.DownloadThread.Abort();
				Part.DownloadThread = null;
			}
			catch {

			}
        }

        /// <summary>
        /// Starts the next queued part, if there is one, and counts it as a running download.
        /// </summary>
        private static void NextDownloadThread()
        {
            if (ToDownloadContainerParts.Count > 0) {
                CurrentDownloadThreads++;
                XO_ContainerPart part = ToDownloadContainerParts[0];
                ToDownloadContainerParts.Remove(part);
                SetupDownloader(part);
            }
        }

        /// <summary>
        /// Synchronized because reports arrive from several download threads. Downloaded is added
        /// to the totals as an increment. The estimate is the bytes left divided by the session
        /// rate: 300 MB left after 100 MB in 50 s gives 2 MB/s and 150 s. The speed is in MiB/s and
        /// excludes bytes present before the start: 100 MiB over 50 s gives 2.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void Downloader_OnProgress(XO_ContainerPart Part, long Downloaded, int Percent, TimeSpan Timespan, double Speed)
        {
            StateService.DownloadedBytes += Downloaded;
            StateService.RemainingBytesToDownload -= Downloaded;
            ActualNeededBytes -= Downloaded;
            ActualDownloadedBytes += Downloaded;
            ElapsedTime = DateTime.Now - DownloadStarted;     
            EstimatedTime = TimeSpan.FromSeconds(ActualNeededBytes / (ActualDownloadedBytes / ElapsedTime.TotalSeconds));

            int percent = UtilService.CalculatePercent(StateService.DownloadedBytes, StateService.TotalBytesNeedToDownload);
            DownloadSpeed = (StateService.DownloadedBytes - StateService.AlreadyDownloadedBytes) / ElapsedTime.TotalSeconds/1024/1024;

            StateService.MainWindow.OnDownloadProgress(percent, EstimatedTime, DownloadSpeed);
            if (StateService.TrackingEnabled) TrackingService.DownloadProgress(percent, DownloadSpeed);
        }

        /// <summary>
        /// Pauses each part's downloader and aborts its thread, ignoring errors. The downloader
        /// objects stay on the parts, so Resume can start them again.
        /// </summary>
        internal static void Pause()
        {
            foreach (XO_ContainerPart part in ResourceService.ClientContainerParts) {

                if (part.Downloader != null) {
                    
                    part.Downloader.Pause();                    
                }
                try {
                    if (part.DownloadThread != null) part.DownloadThread.Abort();
                }
                catch {

                }

            }
        }

        internal static void Resume()
        {
            foreach (XO_ContainerPart part in ResourceService.ClientContainerParts) {

                // Parts that were downloading go on from their .part files, each on its own thread
                // again; parts not yet started are still queued for NextDownloadThread.
                if (part.Downloader != null && !Completed.Contains(part.Filename)) {
                    // The new thread runs the same downloader object, so its event handlers stay
                    // wired to this class.
                    part.DownloadThread = new Thread(part.Downloader.Download);
                    part.DownloadThread.Start();
                }

            }
        }

        /// <summary>
        /// Resets the totals. For each part not yet extracted, it sends a HEAD request for the
        /// remote size and, when an install path is set, reads the local file size. A part with 40
        /// of 100 MB on disk adds 100 to TotalBytesNeedToDownload and 40 to DownloadedBytes. With
        /// getlocal false, local sizes are stored on the parts but not added to the totals.
        /// </summary>
        public static void CollectContentLengths(bool getlocal = true)
        {
            StateService.TotalRemoteContainerLength = 0;
            StateService.TotalBytesNeedToDownload = 0;
            StateService.DownloadedBytes = 0;

            foreach (XO_ContainerPart part in ResourceService.ClientContainerParts) {
                if (!part.AlreadyExtracted) {
                    // The part's local file sits directly in the install folder, under its own
                    // filename.
                    part.LocalPath = EnsureInsideInstallPath(StateService.LocalInstallPath + "\\" + part.Filename);
                    part.RemoteContentLength = GetRemoteContentLength(part);
                    StateService.TotalRemoteContainerLength += part.RemoteContentLength;

                    if (StateService.LocalInstallPath != null) {
                        part.LocalContentLength = UtilService.GetLocalContentLength(part.LocalPath);
                        StateService.TotalBytesNeedToDownload += part.RemoteContentLength;

                        if (getlocal) {
                            StateService.DownloadedBytes += part.LocalContentLength;
                            StateService.AlreadyDownloadedBytes += part.LocalContentLength;
                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// Resolves both paths in full and throws InvalidDataException unless the target lies under
        /// the install folder, compared without regard to case. The base ends with exactly one
        /// separator, so a sibling folder whose name starts the same way does not match. With no
        /// install path set, the path is returned unchecked. The input string is returned, not the
        /// resolved one.
        /// </summary>
        private static string EnsureInsideInstallPath(string path)
        {
            if (string.IsNullOrEmpty(StateService.LocalInstallPath)) return path;
            string basePath = Path.GetFullPath(StateService.LocalInstallPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase)) {
                throw new InvalidDataException("Path is outside the install folder: " + path);
            }
            return path;
        }

        /// <summary>
        /// Requests the part's size with a HEAD request, with no proxy and a 10-second timeout. On
        /// any failure it shows the error window and returns 0, which callers then treat as the
        /// remote size.
        /// </summary>
        internal static long GetRemoteContentLength(XO_ContainerPart part)
        {
            try {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(part.RemotePath);
                request.Method = "HEAD";
                request.Proxy = null;
                request.Timeout = 10000;
                using (WebResponse response = request.GetResponse())
                {
                    return response.ContentLength;
                }
            }
            catch (Exception)
            {
                ShowError();
                return 0;
            }          
        }
        #endregion
    }
}
