/*
 * Progress bar for the extraction and prerequisite stages. Percent changes animate the fill
 * image's width through the sb_BarAni storyboard; its first child animation is reused by resetting
 * From and To before each run. StartExtract resets the bar, SetExtractFileCount stores the total
 * shown in each per-file message, and SetExtractFile advances the file counter and the bar.
 * ExtractComplete and StartPrereq replace the status text and clear the percent label.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using BrivoTra.Services;

namespace BrivoTra.Controls
{
	/// <summary>
	/// Interaction logic for FOD_ExtractProgressBar.xaml
	/// </summary>
	public partial class FOD_ExtractProgressBar
	{
	    private int Percent;
        private Storyboard EaseSB;
        private DoubleAnimation DA;
        private int ExtractFileCount;
		
	    private bool Paused = false;
		private int FileCount = 0;

		public FOD_ExtractProgressBar()
		{
			InitializeComponent();
			EaseSB = FindResource("sb_BarAni") as Storyboard;
            DA = (EaseSB.Children[0] as DoubleAnimation);
		    Background.Source = ResourceService.PB_BackgroundImage;
		    Bar.Source = ResourceService.PB_FillImage;
		}

		public void SetPercent(int percent)
		{
            // Values over 100 and calls made while paused are ignored. Below this, only an
            // increase moves the bar, so SetPercent never moves progress backwards.
            if(percent > 100 || Paused) return;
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
            // Example: at 40 percent with a configured width-per-percent of 3.5, the bar animates
            // from its current width to 140.
            DA.To = Percent * StateService.ProgressBarWidthPerPercent;
			BeginStoryboard(EaseSB);
		}

		private void sb_BarAni_Complete(object sender, EventArgs e)
		{
		    
		}

	    internal void StartExtract()
	    {
            Bar.Width = 0;
            ExtractText.Text = "";
            Percent = 0;
            PercentText.Text = Percent + "%";
	    }

		internal void SetExtractFile(int percent, string FileName)
		{
		    Percent = percent;
            FileCount++;
            ExtractText.Text = String.Format(ResourceService.GetString("ExtractingFile"), FileCount, ExtractFileCount, FileName);
            PercentText.Text = Percent + "%";
            UpdateBarWidth();
		}

        public delegate void UpdateTextDelegate(string message, TextBlock tb);

        internal void SetExtractFileCount(int FileCount)
        {
            ExtractFileCount = FileCount;
        }

        internal void ExtractComplete()
        {
            ExtractText.Text = ResourceService.GetString("ExtractingComplete");
            PercentText.Text = "";
        }

        internal void StartPrereq()
        {
            // Invoke runs the update on the UI thread and blocks the caller until it finishes, so
            // this can be called from a worker thread.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                          new ThreadStart(delegate { 
                           
                            ExtractText.Text = ResourceService.GetString("InstallingPrerequisites");
                            PercentText.Text = "";
                          
                          }));
        }

        private void UpdateText(string message, TextBlock tb)
        {
            tb.Text = message;
        }
	}
}
