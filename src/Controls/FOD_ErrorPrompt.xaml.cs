/*
 * Error dialog that shows a message over the pause-prompt background image. When OK is clicked, it
 * asks the main window to close it, passing whether the error was marked fatal.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrivoTra.Services;

namespace BrivoTra.Controls
{
	/// <summary>
	/// Interaction logic for FOD_ErrorPrompt.xaml
	/// </summary>
	public partial class FOD_ErrorPrompt
	{
		private bool IsFatal;

	    public FOD_ErrorPrompt(string Text, bool Fatal)
		{
			InitializeComponent();
	        Background.Source = ResourceService.LoadImage(StateService.PausePromptBackgroundImage);
            
		    IsFatal = Fatal;
		    this.Text.Text = Text;
		}

        private void FOD_OK_Click(object sender, MouseButtonEventArgs e)
        {
            StateService.MainWindow.CloseErrorPrompt(IsFatal);
        }
	}
}
