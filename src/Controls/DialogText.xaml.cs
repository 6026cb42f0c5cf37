/*
 * User control that displays a string held in its TextContent dependency property, which defaults
 * to an empty string. The Loaded handler copies the value into the inner Text element once, so the
 * displayed text is the value present at load.
 */
using System.Windows;

namespace BrivoTra.Controls
{
	/// <summary>
	/// Interaction logic for DialogText.xaml
	/// </summary>
	public partial class DialogText
	{
        public static readonly DependencyProperty TextContentProperty =
                    DependencyProperty.Register("Text", typeof(string), typeof(DialogText), new PropertyMetadata(string.Empty));

        public string TextContent
        {
            get
            {
                return (string)GetValue(TextContentProperty);
            }
            set
            {
                SetValue(TextContentProperty, value);
            }
        }

		public DialogText()
		{
			InitializeComponent();
		}
        private void DialogText_Loaded(object sender, RoutedEventArgs e)
        {
            Text.Text = TextContent;
        }
	}
}
