/*
 * Slideshow whose constructor loads every configured slide's image and displays the first slide.
 * Start runs a timer whose interval is the current slide's Lifetime in milliseconds. Each tick
 * advances the index with wraparound, shows the next slide's title and image, and restarts the
 * timer with that slide's own Lifetime. Clicking opens the current slide's link and, when tracking
 * is on, reports the click.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using BrivoTra.Services;

namespace BrivoTra.Controls
{
	/// <summary>
	/// Interaction logic for FOD_ImageSlider.xaml
	/// </summary>
    public partial class FOD_ImageSlider
    {
        internal DispatcherTimer Timer = new DispatcherTimer();
        /// <summary>
        /// CurrentIndex starts at 0, so the constructor shows the first slide.
        /// </summary>
        internal int SlideCount, CurrentIndex;

        public FOD_ImageSlider()
        {
            InitializeComponent();
            SlideCount = ResourceService.GetSliderList().Count;
            Timer.Tick += Timer_Tick;

            if (SlideCount > 0)
            {
                foreach (var slide in ResourceService.GetSliderList())
                {
                    slide.Image = ResourceService.LoadImage(slide.URL);
                }

                Title.Text = ResourceService.GetSlide(CurrentIndex).Title;
                // An empty title hides the title background. The constructor only hides it, while
                // LoadNextSlide also shows it again for titled slides.
                if (Title.Text == "")
                {
                    TitleBackground.Visibility = Visibility.Hidden;
                }
                Image.Source = ResourceService.GetSlide(CurrentIndex).Image;
            }
        }

        internal void Start()
        {
            // With zero or one slide there is nothing to rotate, so no timer starts.
            if (SlideCount > 1)
            {
                Timer.Interval = new System.TimeSpan(0, 0, 0, 0, ResourceService.GetSlide(CurrentIndex).Lifetime);
                Timer.Start();
            }
        }

        private void Timer_Tick(object sender, System.EventArgs e)
        {
            CurrentIndex = GetNextIndex();
            LoadNextSlide();
        }

        private void LoadNextSlide()
        {
            // Stopping first makes the new Interval count from the moment the next slide appears.
            Timer.Stop();
            Title.Text = ResourceService.GetSlide(CurrentIndex).Title;
            if (Title.Text == "")
            {
                TitleBackground.Visibility = Visibility.Hidden;
            }
            else
            {
                TitleBackground.Visibility = Visibility.Visible;
            }

            Image.Source = ResourceService.GetSlide(CurrentIndex).Image;

            Timer.Interval = new System.TimeSpan(0, 0, 0, 0, ResourceService.GetSlide(CurrentIndex).Lifetime);
            Timer.Start();
        }

        public int GetNextIndex()
        {
            // Wraps to the first slide: with 3 slides, index 2 gives 0.
            if (CurrentIndex + 1 == SlideCount)
            {
                return 0;
            }
            return CurrentIndex + 1;
        }

        private void Clicked(object sender, MouseButtonEventArgs e)
        {
            if (StateService.MainWindow.UIDisabled) return;
            Process.Start(ResourceService.GetSlide(CurrentIndex).Link);
            if (StateService.TrackingEnabled)
            {
                TrackingService.SliderClick(Title.Text, Path.GetFileName(ResourceService.GetSlide(CurrentIndex).URL), ResourceService.GetSlide(CurrentIndex).Link);
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (StateService.MainWindow.UIDisabled) return;
            Cursor = Cursors.Hand;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (StateService.MainWindow.UIDisabled) return;
            Cursor = Cursors.Arrow;
        }

        
    }
}
