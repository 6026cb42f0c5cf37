/*
 * Image button whose picture is looked up by ImageKey in ResourceService once the control has
 * loaded; in the designer it gets a black background instead. Two storyboard resources, fetched
 * once in the constructor, animate the hover in and out, and their completion handlers set the
 * Glow element's final opacity. Hover handling is skipped while the main window's UI or this
 * button is disabled, unless IgnoreDisabledUI is set.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using BrivoTra.Services;

namespace BrivoTra.Controls
{
	/// <summary>
	/// Interaction logic for FOD_Button.xaml
	/// </summary>
	public partial class FOD_Button
	{
        private Storyboard SB_MouseEnter, SB_MouseLeave;
        public static readonly DependencyProperty ImageKeyProperty = DependencyProperty.Register("ImageKey", typeof(string), typeof(FOD_Button));
        public static readonly DependencyProperty IgnoreDisabledUIProperty = DependencyProperty.Register("IgnoreDisabledUI", typeof(bool), typeof(FOD_Button), new PropertyMetadata(false));
        
        public string ImageKey
        {
            get
            {
                return (string)GetValue(ImageKeyProperty);
            }
            set
            {
                SetValue(ImageKeyProperty, value);
            }
        }

        public bool IgnoreDisabledUI
        {
            get
            {
                return (bool)GetValue(IgnoreDisabledUIProperty);
            }
            set
            {
                SetValue(IgnoreDisabledUIProperty, value);
            }
        }

        /// <summary>
        /// Set by other code in the assembly. When true, hover cursor changes and animations are
        /// skipped unless IgnoreDisabledUI is true.
        /// </summary>
        internal bool Disabled = false;

		public FOD_Button()
		{
			InitializeComponent();
            this.Loaded += FOD_Button_Loaded;
            SB_MouseEnter = (Storyboard)FindResource("sb_MouseEnter");
            SB_MouseLeave = (Storyboard)FindResource("sb_MouseLeave");
		}

        private void FOD_Button_Loaded(object sender, RoutedEventArgs e)
        {
            // In design mode the resource lookup is not run, and the control only gets a black
            // background.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
            {
                Self.Background = new SolidColorBrush(Colors.Black);
            }
            else
            {
                ButtonImage.Source = ResourceService.GetButtonImage(ImageKey);
            }
        }

        #region StoryBoard
        private void sb_MouseEnter_Completed(object sender, EventArgs e)
        {
            Glow.Opacity = 0;
        }

        private void sb_MouseLeave_Completed(object sender, EventArgs e)
        {
            Glow.Opacity = 1;
        }

        private void Self_MouseEnter(object sender, MouseEventArgs e)
        {
            // The | operator binds tighter than &&, so this reads as (UIDisabled or Disabled) and
            // not IgnoreDisabledUI. With IgnoreDisabledUI true, the hover always runs.
            if(StateService.MainWindow.UIDisabled | Disabled && !IgnoreDisabledUI) return;
            Cursor = Cursors.Hand;
            BeginStoryboard(SB_MouseEnter);
        }

        private void Self_MouseLeave(object sender, MouseEventArgs e)
        {
            if (StateService.MainWindow.UIDisabled | Disabled && !IgnoreDisabledUI) return;
            Cursor = Cursors.Arrow;
            BeginStoryboard(SB_MouseLeave);
        }
        #endregion
	}
}
