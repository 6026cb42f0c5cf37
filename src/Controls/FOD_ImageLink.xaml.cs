/*
 * A clickable icon-and-text link built from an XO_Link. Hovering changes the cursor and plays glow
 * storyboards. A click opens the link's URL through the shell and, when tracking is on, reports
 * the click with its label and URL. Every mouse handler does nothing while the main window reports
 * UIDisabled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using BrivoTra.Services;
using BrivoTra.Classes.XMLObjects;


namespace BrivoTra.Controls
{
    /// <summary>
    /// Interaction logic for FOD_ImageLink.xaml
    /// </summary>
    public partial class FOD_ImageLink : UserControl
    {
        private string URL;
        private Storyboard SB_MouseEnter;
        private Storyboard SB_MouseLeave;

        public FOD_ImageLink(XO_Link link)
        {
            InitializeComponent();
            // The storyboards are looked up once here, so the hover handlers can start them
            // without another resource search.
            SB_MouseEnter = (Storyboard)FindResource("sb_MouseEnter");
            SB_MouseLeave = (Storyboard)FindResource("sb_MouseLeave");
            Text.Text = link.Text;
            Icon.Source = ResourceService.LoadImage(link.IconPath);
            URL = link.URL;
            // link.Color must be a string ColorConverter accepts, such as "#FF0000" or "Red"; an
            // unrecognised string throws here and the control is not built.
            Text.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(link.Color));
        }

        private void Self_MouseEnter(object sender, MouseEventArgs e)
        {
            if (StateService.MainWindow.UIDisabled) return;
            Self.Cursor = Cursors.Hand;
            BeginStoryboard(SB_MouseEnter);
        }

        private void Self_MouseLeave(object sender, MouseEventArgs e)
        {
            if (StateService.MainWindow.UIDisabled) return;
            Self.Cursor = Cursors.Arrow;
            BeginStoryboard(SB_MouseLeave);
        }

        private void Self_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (StateService.MainWindow.UIDisabled) return;

            Process.Start(URL);

            if (StateService.TrackingEnabled)
            {
                TrackingService.MenuClicked(Text.Text, URL);
            }

            
        }

        private void sb_MouseEnter_Completed(object sender, EventArgs e)
        {
            // Pins the glow at its final value once the hover animation ends.
            Glow.Opacity = 1.0;
        }

        private void sb_MouseLeave_Completed(object sender, EventArgs e)
        {
            Glow.Opacity = 0.0;
        }
    }
}
