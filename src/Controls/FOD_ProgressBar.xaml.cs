/*
 * A progress bar with status lines for the download, extraction and uninstall phases. SetPercent
 * only moves the bar forward, animating its width to Percent times
 * StateService.ProgressBarWidthPerPercent. SetBytes and SetStats write the time left, bytes
 * remaining and speed. Pause blocks percent and byte updates until Resume, and the Start methods
 * reset the bar and counters before a new phase.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using BrivoTra.Services;

namespace BrivoTra.Controls
{
    /// <summary>
    /// Interaction logic for FOD_ProgressBar.xaml
    /// </summary>
    public partial class FOD_ProgressBar : UserControl
    {
        private int Percent = 0;

        private bool Paused = false;

        Storyboard EaseSB;
        DoubleAnimation DA;

        public FOD_ProgressBar()
        {
            InitializeComponent();
            EaseSB = (Storyboard)FindResource("sb_BarAni");
            DA = (DoubleAnimation)EaseSB.Children[0];
            Background.Source = ResourceService.PB_BackgroundImage;
            Bar.Source = ResourceService.PB_FillImage;
            Bar.Width = 0;
            ProgressText.Text = ResourceService.GetString("Initializing");
        }

        public void SetPercent(int percent)
        {
            // Values above 100, and any value not above the current one, are ignored. The bar
            // therefore never shrinks until Pause, StartExtract or StartUninstall sets Percent
            // back to 0.
            if (percent > 100 || Paused) return;
            if (percent > Percent) 
            {
                Percent = percent;
                PercentText.Text = Percent + "%";
                UpdateBarWidth();                                
            }
        }

        private void UpdateBarWidth()
        {              
			DA.From = Bar.Width;
			// For example, with 4 units per percent, 25 percent animates the width to 100 from
			// wherever it currently stands.
			DA.To = Percent * StateService.ProgressBarWidthPerPercent;			
			BeginStoryboard(EaseSB);            
        }

        private void sb_BarAni_Complete(object sender, EventArgs e)
        {            
        }

        internal void SetBytes(long BytesHave, long BytesNeed, TimeSpan Timespan, double Speed)
        {
            if (Paused) return;
                ProgressText.Text = string.Format(ResourceService.GetString("DownloadStatus"), Timespan.Hours, Timespan.Minutes, Timespan.Seconds, FormatBytes(BytesNeed - BytesHave), Speed.ToString("0.00"));
        }

        internal void Pause()
        {
            ProgressText.Text = ResourceService.GetString("DownloadPaused");
            ProgressText.Foreground = new SolidColorBrush(Colors.White);
            // Zeroing Percent lets the first SetPercent after Resume redraw, even if it repeats
            // the value from before the pause.
            Percent = 0;
            Paused = true;
        }

        private int ConvertBytesToMegabytes(long bytes)
        {
            return Convert.ToInt32((bytes / 1024f) / 1024f);
        }

        private string FormatBytes(long bytes)
        {
            int unit = 1024;
            string[] suffix = new string[] { "GB", "MB", "KB", "Bytes" };
            long unitBytes = (long)Math.Pow(unit, suffix.Length - 1);
            foreach (string unitName in suffix)
            {
                // The comparison is strict and walks down from 1024^3. For example, 1572864 is not
                // above 1073741824 but is above 1048576, giving "1.50 MB"; values of 1 or less
                // fall through to "Done".
                if (bytes > unitBytes)
                {
                    return string.Format("{0:0.00} {1}", decimal.Divide(bytes, unitBytes), unitName);
                }
                unitBytes /= unit;
            }
            return "Done";
        }

        internal void Resume()
        {
            // Only the flag is cleared; the paused text stays until the next SetBytes or SetStats
            // call.
            Paused = false;
        }

        internal void SetError(string error)
        {
            // An empty error restores the white initializing text rather than blanking the line.
            if (error == "") 
            {
                ProgressText.Text = "Initializing...";
                ProgressText.Foreground = new SolidColorBrush(Colors.White);
            }
            else
            {
                ProgressText.Text = error;
                ProgressText.Foreground = new SolidColorBrush(Colors.Red);
            }
        }

        internal void DownloadComplete()
        {
            ProgressText.Text = ResourceService.GetString("DownloadComplete");            
            // Completion sets the full width directly, without animation. The storyboard's held
            // width is removed first, since it would hide the local value.
            Bar.BeginAnimation(WidthProperty, null);
            Bar.Width = StateService.ProgressBarWidthPerPercent * 100;
        }

        internal void UninstallComplete()
        {
            ProgressText.Text = ResourceService.GetString("UninstallComplete");
            Bar.Width = StateService.ProgressBarWidthPerPercent * 100;
        }

        internal void StartExtract()
        {
            ProgressText.Text = "";
            // Clears the storyboard's hold on Width, so the local value of 0 takes effect.
            Bar.BeginAnimation(WidthProperty, null);
            Bar.Width = 0;
            ExtractText.Text = "";
            Percent = 0;
            PercentText.Text = Percent + "%";
        }

        internal void StartUninstall()
        {
            ProgressText.Text = ResourceService.GetString("UninstallProgress");
            Bar.Width = 0;
            ExtractText.Text = "";
            Percent = 0;
            PercentText.Text = Percent + "%";

        }

        int ExtractFileCount = 0;
        internal void SetExtractFile(int FileCount, string FileName)
        {
            // The format arguments are the current file number, the total stored by
            // SetExtractFileCount and the file name. The total must be set first, or it shows 0.
            ExtractText.Text = string.Format(ResourceService.GetString("ExtractingFile"), FileCount, ExtractFileCount, FileName);
        }

        internal void SetExtractFileCount(int FileCount)
        {
            ExtractFileCount = FileCount;
        }

        internal void ExtractComplete()
        {
            ExtractText.Text = ResourceService.GetString("ExtractingComplete");
            PercentText.Text = "";
        }

        internal void SetStats(TimeSpan Timespan, double Speed)
        {

            // Unlike SetBytes, this reads the byte counts from StateService and is not suppressed
            // while paused.
            ProgressText.Text = string.Format(ResourceService.GetString("DownloadStatus"), Timespan.Hours, Timespan.Minutes, Timespan.Seconds, FormatBytes(StateService.TotalBytesNeedToDownload - StateService.DownloadedBytes), Speed.ToString("0.00"));
        }
    }
}
