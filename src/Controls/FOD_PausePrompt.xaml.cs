/*
 * A confirmation overlay for pausing a download, with its background, title and message taken from
 * resources. OK asks the main window to pause and then close the prompt; Cancel only closes it.
 */
using System.Text;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using BrivoTra.Services;

namespace BrivoTra.Controls
{
    /// <summary>
    /// Interaction logic for FOD_PausePrompt.xaml
    /// </summary>
    public partial class FOD_PausePrompt : UserControl
    {
        public FOD_PausePrompt()
        {            
            InitializeComponent();
            Background.Source = ResourceService.LoadImage(StateService.PausePromptBackgroundImage);
            Title.Text = ResourceService.GetString("PausePromptTitle");
            Text.Text = ResourceService.GetString("PauseMessage");
        }

        private void FOD_Cancel_Click(object sender, MouseButtonEventArgs e)
        {            
            StateService.MainWindow.ClosePausePrompt();
        }

        private void FOD_OK_Click(object sender, MouseButtonEventArgs e)
        {            
            // Pausing comes before closing, so the prompt is removed only after the pause request
            // has run.
            StateService.MainWindow.PauseDownload();
            StateService.MainWindow.ClosePausePrompt();
        }
    }
}
