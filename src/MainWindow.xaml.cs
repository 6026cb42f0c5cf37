  /*
   * Runs an installer window. After the user picks a target folder, a worker thread runs
   * DownloadService, and the OnDownload*, OnFile* and OnExtract* methods update the progress
   * controls through BeginInvoke. After extraction it writes uninstall registry values, compiles
   * an uninstall.exe that relaunches the installer with /uninstallprompt, creates shortcuts and
   * runs each prerequisite in turn, then opens a website and starts a program if configured. The
   * handlers share the UIDisabled, Downloading and DownloadComplete flags, and UIDisabled blocks
   * input while a pause or error prompt covers the blurred window.
   */
  using BrivoTra.Classes.ClientObjects;
  using BrivoTra.Classes.XMLObjects;
  using BrivoTra.Controls;
  using BrivoTra.Services;
  using Microsoft.Win32;
  using System;
  using System.CodeDom.Compiler;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.IO;
  using System.Reflection;
  using System.Text;
  using System.Threading;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media;
  using System.Windows.Threading;

  namespace BrivoTra {
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow: Window {
      /// <summary>
      /// Set while a pause or error prompt is open; the mouse handlers and StartDownloadProcess
      /// return early while it is true.
      /// </summary>
      internal bool UIDisabled = false;
      /// <summary>
      /// Set by OnAllDownloadsComplete; once true, PauseDownload does nothing.
      /// </summary>
      internal bool DownloadComplete = false;

      /// <summary>
      /// True from the start of a download until OnAllDownloadsComplete; Close uses it to choose
      /// between the pause prompt and exiting.
      /// </summary>
      internal bool Downloading = false;
      /// <summary>
      /// Null until a download starts; StartDownloadProcess uses it to decide whether to start
      /// fresh or abort and restart.
      /// </summary>
      Thread tDownloadThread;

      /// <summary>
      /// Construction does no work; Init calls InitializeComponent, so it must run before the
      /// window's named elements are used.
      /// </summary>
      public MainWindow() {

      }

      /// <summary>
      /// Loads the XAML, applies images and title from ResourceService, then adds one hidden image
      /// link per entry of the link list to LinkMenu; IL_Loaded positions and reveals each once it
      /// has been laid out.
      /// </summary>
      public void Init() {
        InitializeComponent();
        BackgroundImage.Source = ResourceService.MW_BackgroundImage;
        CloseImage.Source = ResourceService.GetButtonImage("Close");
        MinimizeImage.Source = ResourceService.GetButtonImage("Minimize");
        Title = StateService.GameName;

        foreach (XO_Link Link in ResourceService.GetLinkList()) {
          FOD_ImageLink ImageLink = new FOD_ImageLink(Link);

          ImageLink.HorizontalAlignment = HorizontalAlignment.Left;
          ImageLink.VerticalAlignment = VerticalAlignment.Top;

          ImageLink.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
          // Hidden keeps the link in layout so it gets an ActualWidth, while it stays invisible
          // until IL_Loaded places it.
          ImageLink.Visibility = Visibility.Hidden;

          ImageLink.Loaded += new RoutedEventHandler(IL_Loaded);

          LinkMenu.Children.Add(ImageLink);
        }
      }

      /// <summary>
      /// Uses the CodeDOM C# compiler to write uninstall.exe into the install folder. The generated
      /// program resolves the installer's file name against its current working directory and
      /// starts it with /uninstallprompt. Returns false if the compiler reported any errors, which
      /// are only written to debug output, and true otherwise.
      /// </summary>
      public bool CompileUninstaller() {
        CodeDomProvider provider = CodeDomProvider.CreateProvider("CSharp");
        string OutputPath = System.IO.Path.Combine(StateService.LocalInstallPath, "uninstall.exe");

        CompilerParameters options = new CompilerParameters();
        options.ReferencedAssemblies.Add("System.dll");
        options.GenerateExecutable = true;
        options.OutputAssembly = OutputPath;
        options.GenerateInMemory = false;
        options.TreatWarningsAsErrors = false;

        Assembly executingAssembly = this.GetType().Assembly;
        // Only the file name is kept, so the uninstaller expects the installer beside it;
        // CreateUninstaller copies it there.
        string DownloaderName = System.IO.Path.GetFileName(executingAssembly.CodeBase);

        // The name is spliced into a verbatim string, where each doubled quote becomes one quote
        // in the generated source.
        string codeToCompile = @"
                using System;
                using System.IO;
                using System.Reflection;
                using System.Diagnostics;

                namespace BrivoTra.Uninstaller
                {
                    public class Uninstaller
                    {
                        [STAThread]
                        public static void Main()
                        {
                            string installFolder = System.IO.Path.GetFullPath(""./"");
                            string filePath = System.IO.Path.GetFullPath(Path.Combine(installFolder, """ + DownloaderName + @"""));
                            Process.Start(filePath, ""/uninstallprompt "");
                        }
                    }
                }
                ";

        CompilerResults result = provider.CompileAssemblyFromSource(options, codeToCompile);
        if(result.Errors.Count > 0) {
          foreach(CompilerError CompErr in result.Errors) {
            Debug.WriteLine(CompErr.ToString());
          }
        }

        if (result.Errors.Count > 0) {
          return false;
        }

        return true;

      }

      /// <summary>
      /// Adds uninstall.exe to the tracked file list and writes that list out, writes the uninstall
      /// entry values, and copies the running installer into the install folder if it is not
      /// already there. Throws if the Uninstall key cannot be opened, and wraps any failure inside
      /// the try in a new exception.
      /// </summary>
      private void CreateUninstaller() {
        // Falls der Installer unter einem 64-Bit Windows ausgeführt wird, arbeitet er innerhalb einer 
        // 32-Bit-Umgebung und der Registry-Zweig für 32 Bit Programme wird geöffnet, da das Win6432Node 
        // innerhalb der 32-Bit-Umgebung unsichtbar ist.

        string uninstallRegistryKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        // Get the uninstaller's path and file name
        string uninstallerPath = System.IO.Path.Combine(StateService.LocalInstallPath, "uninstall.exe");
        StateService.FilePaths.Add(uninstallerPath);

        UninstallService.WriteFilePathsResource();

        // Öffne den Schlüssel mit entsprechendem Zugriff
        using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(uninstallRegistryKeyPath, true)) {

          // rk only confirms that the key opens for writing; the values themselves go through
          // RegistryService.SetKeyValues.
          if(rk == null) {
            throw new System.Exception("Uninstall registry key not found.");
          }

          try {
            Assembly executingAssembly = this.GetType().Assembly;

            // Full path of the installer copy in the install folder; it serves as the
            // UninstallString target and as the copy destination below.
            string DownloaderName = System.IO.Path.Combine(StateService.LocalInstallPath, System.IO.Path.GetFileName(executingAssembly.CodeBase));

            List<KeyValuePair<string, string>> Updates = new List<KeyValuePair<string, string>>() {
              new KeyValuePair<string, string>("DisplayName", StateService.GameName),
              new KeyValuePair<string, string>("ApplicationVersion", StateService.AppVersion),
              new KeyValuePair<string, string>("Publisher", StateService.AppPublisher),
              new KeyValuePair<string, string>("DisplayIcon", System.IO.Path.Combine(StateService.LocalInstallPath, StateService.AppDisplayIcon)),
              new KeyValuePair<string, string>("DisplayVersion", StateService.AppVersion.ToString()),
              new KeyValuePair<string, string>("URLInfoAbout", StateService.AppPublisherUrl),
              new KeyValuePair<string, string>("InstallDate", DateTime.Now.ToString("yyyyMMdd")),
              new KeyValuePair<string, string>("UninstallString", DownloaderName + " /uninstallprompt"),
              new KeyValuePair<string, string>("LocalInstallPath", StateService.LocalInstallPath)
            };

            RegistryService.SetKeyValues(RegistryService.UninstallRootKey, Updates);

            string currentFileCodebase = executingAssembly.CodeBase.Substring(8).Replace("/", "\\");

            // File.Copy without overwrite throws on an existing target, so the copy is skipped
            // when the file is already there.
            if (!File.Exists(DownloaderName)) {
              Debug.WriteLine("# copy downloader into the folder");
              File.Copy(currentFileCodebase, DownloaderName);
            }

          }
          catch(Exception exc) {
            Debug.WriteLine("# Exception in CreateUninstaller: " + exc.Message);
            // The original exception is kept as the inner exception so its details survive.
            throw new System.Exception("An error occurred writing uninstall information to the registry.", exc);
          }
        }
      }

      /// <summary>
      /// Removes the error overlay and re-enables input. For a fatal error it first creates the
      /// resume desktop shortcut and then calls CleanupAndExit.
      /// </summary>
      internal void CloseErrorPrompt(bool Fatal) {
        if(Fatal) {
          UtilService.CreateResumeDesktopShortcut();
          CleanupAndExit();
        }

        OverlayBlurBG.Radius = 0;
        ErrorPromptGrid.Children.Clear();
        UIDisabled = false;
        ErrorPromptGrid.Visibility = Visibility.Collapsed;

      }

      /// <summary>
      /// The work runs through BeginInvoke, so callers need not be on the UI thread; input stays
      /// disabled until CloseErrorPrompt.
      /// </summary>
      internal void OpenErrorPrompt(string Error, bool Fatal) {
        this.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
          FOD_ErrorPrompt Prompt = new FOD_ErrorPrompt(Error, Fatal);
          ErrorPromptGrid.Children.Add(Prompt);


          UIDisabled = true;
          // Radius 9 blurs the window behind a prompt, and 0 clears it again; the pause prompt
          // uses the same pair.
          OverlayBlurBG.Radius = 9;
          ErrorPromptGrid.Visibility = Visibility.Visible;
        }));

      }

      /// <summary>
      /// Unlike OnFileExtracted, this touches the control directly, so it has to be called on the
      /// UI thread.
      /// </summary>
      internal void OnFileExtractStart(int FileCount) {
        ExtractProgressControl.SetExtractFileCount(FileCount);

      }


      /// <summary>
      /// Does nothing once downloading has finished. Otherwise it pauses the service and the
      /// progress display, swaps Pause for Resume, reports the stop when tracking is on, and then
      /// exits through CleanupAndExit.
      /// </summary>
      internal void PauseDownload() {
        if (DownloadComplete)
          return;

        DownloadService.Pause();
        ProgressControl.Pause();
        PauseButton.Visibility = Visibility.Collapsed;
        ResumeButton.Visibility = Visibility.Visible;

        if (StateService.TrackingEnabled)
        {
          TrackingService.DownloadStop();
        }

        CleanupAndExit();
      }

      /// <summary>
      /// Shows a blocking connection-failure box, queues a Shutdown, then ends the process with
      /// Environment.Exit; the queued Shutdown runs only if the dispatcher gets control first.
      /// </summary>
      internal void ShowError() {

        MessageBox.Show(ResourceService.GetString("FailedToConnect"), "Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
        this.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
          Application.Current.Shutdown();
        }));
        System.Environment.Exit(0);
      }

      /// <summary>
      /// Creates the desktop shortcut; when InstallAfterExtract is set, it also registers and
      /// compiles the uninstaller and adds Start-menu shortcuts. It then runs each prerequisite and
      /// finishes with OnThirdPartyInstallsComplete.
      /// </summary>
      internal void OnExtractComplete() {

        UtilService.CreateDesktopShortcut();

        if (StateService.ClientContainer.InstallAfterExtract) {
          CreateUninstaller();
          CompileUninstaller();
          if (StateService.ClientContainer.InstallAfterExtract) {
            UtilService.CreateStartMenuShortcut();
            UtilService.CreateUninstallStartMenuShortcut();
          }

        }
        
        
        ExtractProgressControl.StartPrereq();
        foreach(PreReqs PreReq in StateService.Prerequisites) {

          if (StateService.TrackingEnabled)
          {
            TrackingService.PrereqRunStart(System.IO.Path.GetFileName(PreReq.GetFilePath));
          }

          // The path is the install folder joined with the prerequisite's relative path;
          // WaitForExit blocks the calling thread, so prerequisites run strictly one after
          // another.
          var product = Process.Start(StateService.LocalInstallPath + "\\" + PreReq.GetFilePath, PreReq.GetFileParams);
          product.WaitForExit();

          if (StateService.TrackingEnabled)
          {
            // The exit code is only reported to tracking; a non-zero code does not stop the loop.
            TrackingService.PrereqRunEnd(System.IO.Path.GetFileName(PreReq.GetFilePath), product.ExitCode);
          }
        }
        OnThirdPartyInstallsComplete();
      }

      /// <summary>
      /// Marks the run finished, opens WebsiteOnComplete if it is neither null nor empty, starts
      /// RunOnComplete from the install folder and ignores any failure to start it, then removes
      /// the resume shortcut and exits.
      /// </summary>
      internal void OnThirdPartyInstallsComplete() {
        StateService.Finished = true;

        if (StateService.WebsiteOnComplete != null && StateService.WebsiteOnComplete != "") {
          Process.Start(StateService.WebsiteOnComplete);
        }

        if (StateService.RunOnComplete != "") {
          try {
            ProcessStartInfo startinfo = new ProcessStartInfo();
            // With this working directory, the launched program resolves relative paths against
            // the install folder.
            startinfo.WorkingDirectory = StateService.LocalInstallPath + "\\";
            startinfo.FileName = StateService.LocalInstallPath + "\\" + StateService.RunOnComplete;
            Process.Start(startinfo);
          }
          catch {

          }
        }

        UtilService.DeleteResumeDesktopShortcut();
        CleanupAndExit();
      }

      /// <summary>
      /// Marshals onto the extract control's dispatcher, so any thread may call this.
      /// </summary>
      internal void OnFileExtracted(string file, int percent) {
        ExtractProgressControl.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
          ExtractProgressControl.SetExtractFile(percent, file);
        }));

      }

      /// <summary>
      /// Places each link after the previous one, 50 pixels from the top at the running offset,
      /// then advances the offset by its ActualWidth plus a 15 pixel gap. For example, offset 20
      /// and a link 100 wide put the link at 20 and move the offset to 135. Links are thus laid out
      /// in the order their Loaded events fire.
      /// </summary>
      private void IL_Loaded(object sender, RoutedEventArgs e) {
        FOD_ImageLink IL = sender as FOD_ImageLink;

        IL.Margin = new Thickness(StateService.LinksStartXOffset, 50, 0, 0);

        IL.Visibility = Visibility.Visible;

        StateService.LinksStartXOffset += (int)IL.ActualWidth + 15;
      }

      /// <summary>
      /// When resuming is possible, the download starts at once, without waiting for bNext.
      /// </summary>
      private void Window_Loaded(object sender, RoutedEventArgs e) {
        if(StateService.CanResume) {
          StartDownloadProcess(false);
        }
      }


      /// <summary>
      /// Blurs the window, blocks input and shows the pause prompt; ClosePausePrompt reverses each
      /// step.
      /// </summary>
      private void OpenPromptPause() {
        UIDisabled = true;
        OverlayBlurBG.Radius = 9;

        PausePromptGrid.Visibility = Visibility.Visible;
      }

      internal void ClosePausePrompt() {
        UIDisabled = false;
        OverlayBlurBG.Radius = 0;

        PausePromptGrid.Visibility = Visibility.Collapsed;
      }

      /// <summary>
      /// DragMove throws if the left button is no longer pressed when it runs; the empty catch
      /// ignores that.
      /// </summary>
      private void Window_MouseDown(object sender, MouseButtonEventArgs e) {
        if (e.ChangedButton == MouseButton.Left) {
          try {
            DragMove();
          }
          catch {

          }
        }
      }

      /// <summary>
      /// While a prompt has input disabled, both hover handlers leave the cursor unchanged.
      /// </summary>
      private void Image_MouseEnter(object sender, MouseEventArgs e) {
        if (UIDisabled)
          return;

        Cursor = Cursors.Hand;
      }

      private void Image_MouseLeave(object sender, MouseEventArgs e) {
        if (UIDisabled)
          return;

        Cursor = Cursors.Arrow;
      }

      /// <summary>
      /// While downloading, closing shows the pause prompt instead of exiting straight away.
      /// </summary>
      private void Close(object sender, MouseButtonEventArgs e) {
        if (UIDisabled)
          return;

        if (Downloading) {
          OpenPromptPause();
        }
        else {
          CleanupAndExit();
        }


      }

      private void Minimize(object sender, MouseButtonEventArgs e) {
        if (UIDisabled)
          return;

        WindowState = WindowState.Minimized;
      }

      /// <summary>
      /// On the first call it validates the picked path, stores it, creates the resume shortcut,
      /// switches to the progress view and starts the download on a new thread. If a thread already
      /// exists, it is aborted and cleared, and the method calls itself once more to take the first
      /// branch.
      /// </summary>
      private void StartDownloadProcess(bool FromResume = false) {
        if (UIDisabled)
          return;

        if (tDownloadThread == null) {
          if (!PickPathControl.ValidatePath()) {
            return;
          }

          Downloading = true;

          StateService.LocalInstallPath = PickPathControl.GetSelectedPath();

          // Unless resuming, DefaultInstallPath is appended when the path doesn't already contain
          // it: C:\Games with Game gives C:\Games\Game, while C:\Games\Game is kept as is.
          if (!UtilService.IsResume() && StateService.LocalInstallPath.IndexOf(StateService.DefaultInstallPath) < 0) {
            StateService.LocalInstallPath = System.IO.Path.Combine(StateService.LocalInstallPath, StateService.DefaultInstallPath);
          }

          // The resume shortcut created here is removed in OnThirdPartyInstallsComplete.
          UtilService.CreateResumeDesktopShortcut();

          PickPathControl.Visibility = Visibility.Collapsed;
          ImageSlider.Visibility = Visibility.Visible;
          ImageSlider.Start();
          StartupGrid.Visibility = Visibility.Collapsed;
          ProgressGrid.Visibility = Visibility.Visible;

          tDownloadThread = new Thread(() => InitDownloadService(FromResume));
          tDownloadThread.Start();

        }
        else {
          try {
            tDownloadThread.Abort();
          }
          catch {

          }
          tDownloadThread = null;

          // The recursion ends after one step because tDownloadThread is now null; an invalid path
          // or UIDisabled can still make it return without starting.
          StartDownloadProcess(FromResume);

        }

      }

      /// <summary>
      /// Runs on the worker thread, calling DownloadService.Init before Start.
      /// </summary>
      private void InitDownloadService(bool FromResume = false) {
        DownloadService.Init(FromResume);
        DownloadService.Start();
      }

      internal void OnDownloadProgress(int Percent, TimeSpan Timespan, double Speed) {
        ProgressControl.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
          ProgressControl.SetPercent(Percent);
          ProgressControl.SetStats(Timespan, Speed);
        }));

      }

      /// <summary>
      /// A fatal error opens the error prompt. Otherwise the message is shown on the progress
      /// control, the calling thread sleeps 3000 ms, and the message is cleared, so the caller is
      /// blocked for three seconds.
      /// </summary>
      internal void OnDownloadError(string Error, bool Fatal) {
        if(Fatal) {
          OpenErrorPrompt(Error, Fatal);
        }
        else {
          ProgressControl.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
            ProgressControl.SetError(Error);
          }));

          Thread.Sleep(3000);
          ProgressControl.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
            ProgressControl.SetError("");
          }));
        }

      }

      /// <summary>
      /// With tracking on, hides the window and waits 3000 ms; then it queues Shutdown and calls
      /// Environment.Exit(0), so the process ends with exit code 0.
      /// </summary>
      private void Exit()
      {
        if (StateService.TrackingEnabled)
        {
          try
          {
            Hide();
          }
          catch (Exception exc)
          {
            System.Diagnostics.Debug.WriteLine("# error on exit: " + exc.Message);
          }
          Thread.Sleep(3000);
        }

        ProgressControl.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
          Application.Current.Shutdown();
        }));
        System.Environment.Exit(0);
      }

      /// <summary>
      /// The flags are set first, which turns PauseDownload into a no-op and lets Close exit
      /// directly. Then, on the UI thread, it marks the progress complete, greys out and disables
      /// Pause, and swaps the download view for the extract view.
      /// </summary>
      internal void OnAllDownloadsComplete() {
        DownloadComplete = true;
        Downloading = false;
        ProgressControl.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
          ProgressControl.DownloadComplete();
          PauseButton.Opacity = 0.4; PauseButton.Disabled = true;
        }));

        this.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
          ProgressControl.Visibility = Visibility.Collapsed;
          ExtractProgressControl.Visibility = Visibility.Visible;
        }));

      }

      private void StartInstall() {
      }

      private void StartRARInstaller() {
      }

      // RAR Extractor Starts

      private void RARExtractor_OnPercentChange(int Percent) {
        ProgressControl.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
          ProgressControl.SetPercent(Percent);
        }));
      }

      private void RARExtractor_OnFileProcessing(int FileCount, string FileName) {
        ProgressControl.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
          ProgressControl.SetExtractFile(FileCount, FileName);
        }));
      }

      /// <summary>
      /// Unlike the other extractor handlers, this one calls the control without the dispatcher.
      /// </summary>
      private void RARExtractor_OnGetFileCount(int FileCount) {
        ProgressControl.SetExtractFileCount(FileCount);
      }

      /// <summary>
      /// Shows that extraction is done, creates the desktop shortcut, then exits through
      /// CleanupAndExit.
      /// </summary>
      private void RARExtractor_OnComplete() {
        ProgressControl.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
          ProgressControl.ExtractComplete();
        }));

        UtilService.CreateDesktopShortcut();

        if (StateService.RunOnComplete != "") {
          try {
          }
          catch {

          }
        }

        CleanupAndExit();
      }

      private void StartExecutableInstaller() {
        CleanupAndExit();
      }

      /// <summary>
      /// Ends the tracking session when enabled, queues Shutdown, and then calls Exit, which
      /// terminates the process.
      /// </summary>
      private void CleanupAndExit()
      {
        if (StateService.TrackingEnabled)
        {
          TrackingService.SessionEnd();
        }

        ProgressControl.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
          Application.Current.Shutdown();
        }));
        Exit();
      }

      /// <summary>
      /// This handler is bound to Closed in XAML.
      /// </summary>
      private void Window_Closed(object sender, EventArgs e) {
        CleanupAndExit();

      }

      /// <summary>
      /// OnAllDownloadsComplete sets Disabled, so after completion the pause prompt can no longer
      /// be opened.
      /// </summary>
      private void PauseButton_MouseDown(object sender, MouseButtonEventArgs e) {
        if (PauseButton.Disabled)
          return;

        OpenPromptPause();
      }

      /// <summary>
      /// Restarts through StartDownloadProcess(true), which aborts any existing worker thread
      /// first, then swaps the buttons back.
      /// </summary>
      private void ResumeButton_MouseDown(object sender, MouseButtonEventArgs e) {
        ProgressControl.Resume();

        StartDownloadProcess(true);
        PauseButton.Visibility = Visibility.Visible;
        ResumeButton.Visibility = Visibility.Collapsed;
      }

      /// <summary>
      /// This handler is bound to Closing in XAML. Cancel is left unset, so closing proceeds.
      /// </summary>
      private void Window_Closing(object sender, CancelEventArgs e) {

      }

      /// <summary>
      /// The Next button starts the download with FromResume false.
      /// </summary>
      private void bNext_MouseDown(object sender, MouseButtonEventArgs e) {
        StartDownloadProcess(false);
      }

      private void Button_MouseDown(object sender, MouseButtonEventArgs e) {

      }
    }
  }
