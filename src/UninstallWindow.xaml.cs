/*
 * Uninstall prompt that SplashWindow shows when the application is started with the uninstall
 * flag. Init fills images, text and link buttons from ResourceService, and each link is placed
 * once it has loaded. The OK button starts the uninstall: when UninstallService lists files, the
 * window switches to a progress view and deletes them while a callback reports percentages; at 100
 * it marks completion and restores the startup grid, so the next OK closes the window. With no
 * listed files, the folder, shortcuts and registry entries are removed directly and the
 * application shuts down. Close, Cancel and Window_Closed all go through ShutDownApp, which
 * repeats that cleanup only after a completed uninstall.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Animation;
using BrivoTra.Controls;
using BrivoTra.Services;
using BrivoTra.Classes.XMLObjects;
using System.Threading;
using System.Text;

namespace BrivoTra
{
	public partial class UninstallWindow : Window
	{

		internal bool UIDisabled = false;

        /// <summary>
        /// Set only by the progress callback at 100 percent; it switches what OK does and gates the
        /// cleanup in ShutDownApp.
        /// </summary>
        bool IsUninstallComplete = false;

		public UninstallWindow()
		{
			this.InitializeComponent();
        }

		private void Init(object sender, RoutedEventArgs e)
		{
			this.BackgroundImage.Source = ResourceService.MW_BackgroundImage;
			this.CloseImage.Source = ResourceService.GetButtonImage("Close");
			this.MinimizeImage.Source = ResourceService.GetButtonImage("Minimize");
            this.DialogUninstall.TextContent = ResourceService.GetString("Uninstall");
            
            foreach(var link in ResourceService.GetLinkList())
            {
                var linkBtn = new FOD_ImageLink(link);
                linkBtn.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                linkBtn.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                // Measured with unbounded space so the control computes its natural size; it stays
                // hidden until IL_Loaded gives it its place.
                linkBtn.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                linkBtn.Visibility = Visibility.Hidden;
                linkBtn.Loaded += IL_Loaded;
                LinkMenu.Children.Add(linkBtn);
            }
		}

        /// <summary>
        /// Lays links out left to right using a shared running offset plus a 15 px gap: starting at
        /// 20 with widths 80 and 60, the links land at 20 and 115 and the offset ends at 190.
        /// </summary>
        private void IL_Loaded(object sender, RoutedEventArgs e)
        {
            var button = sender as FOD_ImageLink;
            button.Margin = new Thickness(StateService.LinksStartXOffset, 50, 0, 0);
            button.Visibility = Visibility.Visible;
            StateService.LinksStartXOffset += (int)button.ActualWidth + 15;
        }

        private void ShutDownApp()
        {
            if (IsUninstallComplete)
            {
                UninstallService.DeleteAppFolder();
                UtilService.RemoveStartMenuShortcuts();
                UtilService.DeleteResumeDesktopShortcut();
                UtilService.DeleteDesktopShortcut();
                UninstallService.DeleteRegistryEntries();
            }

            // Queued on the dispatcher, so when called from the UI thread the shutdown runs only
            // after the 300 ms pause and Hide below.
            this.Dispatcher.BeginInvoke(new MethodInvoker(() =>
            {
                System.Windows.Application.Current.Shutdown();
            }));
            try
            {
                Thread.Sleep(300);
                Hide();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("# ex in shutDownApp() " + ex.Message);
            }
        }

        private void Close(object sender, MouseButtonEventArgs e)
        {
            ShutDownApp();
        }

		private void Minimize(object sender, MouseButtonEventArgs e)
		{
			this.WindowState = WindowState.Minimized;
		}
		private void Image_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
				this.Cursor = System.Windows.Input.Cursors.Hand;
		}

		private void Image_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			this.Cursor = System.Windows.Input.Cursors.Arrow;
		}

		private void Window_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				try
				{
					DragMove();
				}
				catch
				{ }
			}
		}

		private void Window_Closed(object sender, EventArgs e)
		{
            ShutDownApp();
		}
        #region uninstall

        private void OkButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(!IsUninstallComplete)
            {
                UninstallApp();
            }
            else
            {
                ShutDownApp();
            }
        }

        private void UninstallApp()
        {
            // The returned count selects the path: any listed files are deleted one by one with
            // progress, none means direct removal.
            if (UninstallService.ReadFilePathsFromResource() > 0)
            {
                // Queued rather than run inline, so the view switch happens only once the UI
                // thread is free.
                this.Dispatcher.BeginInvoke(new MethodInvoker(() =>
                    {
                        ProgressControl.StartUninstall();
                        StartupGrid.Visibility = System.Windows.Visibility.Collapsed;
                        ProgressGrid.Visibility = System.Windows.Visibility.Visible;
                    }));

                // May be called from any thread; each report is marshalled to the progress
                // control's dispatcher, and the completion branch runs once because it sets the
                // flag it checks.
                System.Action<int> deleted = percent => {
                    ProgressControl.Dispatcher.BeginInvoke(new MethodInvoker(() =>
                    {
                        if (percent >= 100 && !IsUninstallComplete)
                        {
                            IsUninstallComplete = true;
                            ProgressControl.UninstallComplete();
                            // Blocks the UI thread for 350 ms between the completion display and
                            // restoring the startup grid.
                            Thread.Sleep(350);
                            CancelButton.Visibility = System.Windows.Visibility.Collapsed;
                            StartupGrid.Visibility = System.Windows.Visibility.Visible;
                        }
                        // Queued again, so the percentage is set after the completion handling
                        // above has finished.
                        this.Dispatcher.BeginInvoke(new MethodInvoker(() =>
                        {
                            ProgressControl.SetPercent(percent);
                        }));
                    }));
                };
                Thread.Sleep(300);
                UninstallService.DeleteAppFiles(deleted);
            }
            else
            {
                // IsUninstallComplete stays false here, so the ShutDownApp call below does not run
                // the same removals a second time.
                UninstallService.DeleteAppFolder();
                UtilService.RemoveStartMenuShortcuts();
                UtilService.DeleteResumeDesktopShortcut();
                UtilService.DeleteDesktopShortcut();
                UninstallService.DeleteRegistryEntries();
                ShutDownApp();
            }


        }

        #endregion

        private void CancelButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ShutDownApp();
        }
    }
}
