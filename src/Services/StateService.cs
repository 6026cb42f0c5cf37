/*
 * Holds the client's shared settings and run state as static fields: values from the settings
 * (game key and name, images, shortcut and app details, tracking options), references to the
 * windows, and the byte counters that DownloadService updates during a download. There is no logic
 * here; the other services set and read the fields directly.
 */
using BrivoTra.Classes.XMLObjects;
using System.Collections.Generic;
using System.Resources;
using BrivoTra.Properties;
using BrivoTra.Classes;
using BrivoTra.Classes.ClientObjects;

namespace BrivoTra.Services {
    public static class StateService {

        #region "Computed Props"
        public static string DefaultInstallParentPath { get; internal set; }
        #endregion

        #region Fields (1)
        internal static string GameKey;
        internal static string GameName;
        internal static string XMLURL = "http://xml.publisher.example/client_us.xml";

        /// <summary>
        /// Number of parts DownloadService.Start launches at once; with 0 or less, no download
        /// starts from Start.
        /// </summary>
        internal static int MaxDownloadThreads;

        internal static string DefaultInstallPath;
        internal static bool CanResume = false;


        internal static int LinksStartXOffset;
        /// <summary>
        /// DownloadService reports progress, errors and completion to this window, and
        /// ResourceService queues image loads on its dispatcher.
        /// </summary>
        internal static MainWindow MainWindow;
        internal static UninstallWindow UninstallWindow;

        internal static string MainBackgroundImage;
        internal static string ProgressBarBackImage;
        internal static string ProgressBarFillImage;
        internal static double ProgressBarWidthPerPercent;
        internal static string PausePromptBackgroundImage;

        /// <summary>
        /// Root for downloaded parts and the folder that paths are checked against. When it is
        /// null, CollectContentLengths reads no local sizes.
        /// </summary>
        internal static string LocalInstallPath;
        internal static string ResumeShortcutName;
        internal static string CreateShortcutName;

        internal static string CreateShortcutTarget;

        internal static string RunOnComplete;

        #region Prerequisites
        /// <summary>
        /// Each entry pairs a file path with its parameter string.
        /// </summary>
        internal static List<PreReqs> Prerequisites = new List<PreReqs>();
        internal static string CreateUninstallShortcutName = "uninstall";
        internal static string CreateUninstallShortcutTarget = "uninstall.exe";
        #endregion

        #region Tracking
        /// <summary>
        /// While this is false, DownloadService makes no tracking calls.
        /// </summary>
        internal static bool TrackingEnabled = false;
        internal static Dictionary<string, string> TrackingCustomValues = new Dictionary<string, string>();
        #endregion




        #endregion Fields 
        #region Props
        internal static long TotalRemoteContainerLength = 0;
        /// <summary>
        /// Sum of the remote sizes of parts not yet extracted, counted only when an install path is
        /// set. DownloadedBytes starts as the matching sum of local sizes and grows with progress,
        /// while RemainingBytesToDownload starts at this total in Init and falls with each report.
        /// </summary>
        internal static long TotalBytesNeedToDownload = 0;
        internal static long DownloadedBytes = 0;
        internal static long RemainingBytesToDownload = 0;
        #endregion
        #region Properties (4)
        internal static ClientContainer ClientContainer = new ClientContainer();
        internal static List<string> AlreadyExtractedParts;
        internal static List<string> FilePaths = new List<string>();
        internal static List<string> ProcessNames = new List<string>();


        public static string GAContainerPrefix;
        internal static string WebsiteOnComplete;
        internal static string TrackingURL;
        internal static TrackingHTTPMethod TrackingHTTPMethod;
        internal static int TrackingDownloadProgress;
        internal static int TrackingInstallProgress;

        internal static string CDNNodeIP = "";

        internal static string AppName;
        internal static string AppVersion;
        internal static string AppUrl;
        internal static string HelpUrl;
        internal static string AppPublisher;
        internal static string AppDisplayIcon;
        internal static string AppPublisherUrl;
        internal static string AppCopyright;
        internal static string AppStartmenuGroup;
        #endregion Properties 

        #region Fields (1) 

        internal static bool Finished = false;
        /// <summary>
        /// Bytes that were already on disk when sizes were collected; the speed figure subtracts
        /// them so that only this session's bytes count.
        /// </summary>
        internal static long AlreadyDownloadedBytes = 0;

        #endregion Fields  
    }
}
