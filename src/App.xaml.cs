/*
 * Lets only one copy of the application run at a time by means of a named system-wide mutex. A
 * second launch restores and focuses the window of every other process with the same name, then
 * ends before any window of its own is created. The first instance scans its arguments for the
 * uninstall flag and, if an override XML file is in the working directory, points
 * StateService.XMLURL at it before normal startup. On exit, and on any unhandled exception, an
 * active download or extraction is reported as stopped to DownloadService.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using BrivoTra.Services;
using System.Threading;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace BrivoTra
{
    public partial class App : Application
	{
        /// <summary>
        /// Set in OnStartup before base.OnStartup runs; SplashWindow reads it to choose between the
        /// main window and the uninstall window.
        /// </summary>
        public static bool IsStartedAsUninstaller = false;
        private Mutex _InstanceMutex = null;

        #region Windows API Code
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);
        #endregion

        protected override void OnStartup(StartupEventArgs e)
        {
            // Registered before anything else so that exceptions thrown during the rest of startup
            // already reach the handler.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(Application_UnhandledException);

            bool createdNew;

            // With initiallyOwned true the first process to create this name owns the mutex;
            // createdNew comes back false when another running instance already created it.
            _InstanceMutex = new Mutex(true, "GDownloader", out createdNew);
            if (!createdNew)
            {
                //  bring existing window to front
                Process current = Process.GetCurrentProcess();
                // Matches by process name only, so every other running copy with the same
                // executable name is restored and focused.
                foreach (Process process in Process.GetProcessesByName(current.ProcessName))
                {
                    if (process.Id != current.Id)
                    {
                        //raise existing window
                        ShowWindow(process.MainWindowHandle, 9); // 9 = SW_RESTORE
                        Thread.Sleep(100);
                        SetForegroundWindow(process.MainWindowHandle);
                    }
                }

                //  shut this instance down
                _InstanceMutex = null;
                // Exits before base.OnStartup, so this duplicate instance never creates a window.
                System.Environment.Exit(0);
            }
            else
            {
                // The flag is matched in any position, and repeating it has no further effect.
                for (int i = 0; i != e.Args.Length; ++i)
                {
                    if (e.Args[i] == "/uninstallprompt")
                    {
                        IsStartedAsUninstaller = true;
                    }
                }

            
                //check if override xml file is there
                if(File.Exists("XMLOverride.xml"))
                {
                    System.Diagnostics.Debug.WriteLine("# TAKE XMLOverride from: " + System.IO.Directory.GetCurrentDirectory() + "\\XMLOverride.xml");
                    // SplashWindow passes this value through string.Format with the game key, so a
                    // local path with no placeholder is used as it stands.
                    StateService.XMLURL = System.IO.Directory.GetCurrentDirectory() + "\\XMLOverride.xml";
                }

                base.OnStartup(e);
            }

        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Null-conditional because the field can be null when this instance was not the first.
            _InstanceMutex?.ReleaseMutex();
            if (DownloadService.IsDownloading)
            {
                DownloadService.DownloadStopped();
            }

            if (DownloadService.IsExtracting)
            {
                DownloadService.ExtractionStopped();
            }

            base.OnExit(e);
        }

        private void Application_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (DownloadService.IsDownloading)
            {
                DownloadService.DownloadStopped();
            }

            if (DownloadService.IsExtracting)
            {
                DownloadService.ExtractionStopped();
            }

            // Once the main window exists the error is reported inside it and the process keeps
            // running; before that, a message box is shown and the process is terminated.
            if (StateService.MainWindow != null)
            {
                StateService.MainWindow.OpenErrorPrompt(ResourceService.GetString("UnknownError"), true);
            }
            else
            {
                MessageBox.Show(ResourceService.GetString("UnknownError"));
                Shutdown();
                Environment.Exit(0);
            }
        }
    }
}
