/*
 * Splash screen shown while the installer loads its configuration. On load it creates the main
 * window, then starts a worker thread that reads the game key, checks whether a resume is
 * possible, fetches the configuration XML and initialises XMLService and ResourceService. Any
 * failure shows the load error and ends the process. On success it hands back to the UI thread to
 * initialise the main window, hide the splash and show either the main or the uninstall window.
 * _GetXMLData reads an override file through WebClient, or else performs a plain HTTP GET with a
 * ten-second timeout, recording the CDN address it connected to.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Diagnostics;
using BrivoTra.Services;
using System.Windows.Controls;
using System.Net;
using System.Windows.Media.Animation;
using System.Threading;
using System.Windows.Forms;

namespace BrivoTra
{
	public partial class SplashWindow : Window
	{
		public SplashWindow()
		{
			this.InitializeComponent();
		}

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Created here on the UI thread, so the worker thread only has to reach it through the
            // dispatcher.
            StateService.MainWindow = new MainWindow();
            // The network request runs off the UI thread so the splash keeps rendering while it
            // waits.
            new Thread(() => Load()).Start();
        }

        private void ShowError()
        {
            // Runs on the worker thread; the message box blocks it until the user dismisses the
            // box.
            System.Windows.MessageBox.Show(ResourceService.GetXMLLoadError(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            this.Dispatcher.BeginInvoke(new MethodInvoker(() =>
            {
                System.Windows.Application.Current.Shutdown();
            }));
            // Exit ends the process at once, so the queued Shutdown may never get to run.
            System.Environment.Exit(0);
        }

        private void Load()
        {
            StateService.GameKey = BrivoTra.Properties.Resources.GameKey;
            if (UtilService.IsResume())
            {
                StateService.CanResume = true;
            }
            
            try
            {
                // XMLURL serves as a composite format string with the game key as its only
                // argument; a null download result is passed to Init, and a false return or an
                // exception both lead to ShowError.
                bool xmlValid = XMLService.Init(_GetXMLData(string.Format(StateService.XMLURL, StateService.GameKey)));
                if (!xmlValid)
                {
                    ShowError();
                    return;
                }
                // Depends on the parsed XML, so it runs only after XMLService.Init reports valid
                // data.
                ResourceService.Init();
            }
            catch(Exception)
            {
                ShowError();
                return;
            }

            // Queues the UI work and lets the worker continue at once, so the tracking call below
            // can run before the windows appear.
            this.Dispatcher.BeginInvoke(new MethodInvoker(() =>
            {
                StateService.MainWindow.Init();
                Thread.Sleep(100);
                Hide();
                if (!App.IsStartedAsUninstaller)
                {
                    StateService.MainWindow.Show();
                }
                else
                {
                    StateService.UninstallWindow = new UninstallWindow();
                    StateService.UninstallWindow.Show();
                }
            }));

            if (StateService.TrackingEnabled)
            {
                TrackingService.SessionStart();
            }

        }

        private string _GetXMLData(string url)
        {
            // get XML Overridefile
            if (url.Contains("XMLOverride.xml"))
            {
                try
                {
                    // If reading the override fails, the message is logged and the same path falls
                    // through to the HTTP branch below.
                    using (var client = new WebClient())
                    {
                        client.Encoding = Encoding.UTF8;
                        Debug.Write(client.DownloadString(url));
                        return client.DownloadString(url);
                    }
                }
                  catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }

            string result = null;
            int code = 0;
            HttpWebResponse response = null;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                // A null proxy makes the request connect directly instead of through the system
                // proxy.
                request.Proxy = null;
                request.Timeout = 10000;
                // The address is captured only while none is recorded; returning null from the
                // delegate leaves the choice of local endpoint to the system.
                if (string.IsNullOrEmpty(StateService.CDNNodeIP))
                {
                    request.ServicePoint.BindIPEndPointDelegate += delegate (ServicePoint servicePoint, IPEndPoint remoteEndPoint, int retryCount)
                    {
                        StateService.CDNNodeIP = remoteEndPoint.Address.ToString();
                        return null;
                    };
                }
                response = (HttpWebResponse)request.GetResponse();
                using (var responseStream = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("utf-8")))
                {
                    result = responseStream.ReadToEnd();
                }

                code = (int)response.StatusCode;
            }
            catch (WebException webex)
            {
                // For an HTTP error status the code is read from the error response; any other
                // failure leaves it at 0, and in both cases the method returns null.
                if (webex.Status == WebExceptionStatus.ProtocolError)
                {
                    code = (int)((HttpWebResponse)webex.Response).StatusCode;
                }
            }
            finally
            {
                // Closed in finally so the connection is released on error paths too.
                if (response != null) response.Close();
            }
            return result;
        }

        /// <summary>
        /// Round-trips the text through code page 1252, so characters that page cannot represent
        /// come back as the encoder's replacement character, while for example "é" survives
        /// unchanged.
        /// </summary>
        public string ConvertUTF8ToWin1252(string source)
        {
            System.Text.Encoding utf8 = new System.Text.UTF8Encoding();
            System.Text.Encoding win1252 = System.Text.Encoding.GetEncoding(1252);

            byte[] utf8Bytes = utf8.GetBytes(source);

            byte[] win1252Bytes = System.Text.Encoding.Convert(utf8, win1252, utf8Bytes);
            string win1252String = win1252.GetString(win1252Bytes);
            return win1252String;
        }
    }
}
