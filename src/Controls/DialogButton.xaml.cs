/*
 * User control that shows a caption held in its TextContent dependency property. When the control
 * loads, the handler copies that value into the inner Button element's Text, so the caption is the
 * value present at load time. The mouse-enter and mouse-leave handlers set the cursor.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace BrivoTra.Controls
{
    public partial class DialogButton
    {
        public static readonly DependencyProperty TextContentProperty =
            DependencyProperty.Register("Text", typeof (string), typeof (DialogButton), new PropertyMetadata(string.Empty));

        public string TextContent{
            get{
                return (string)GetValue(TextContentProperty);
            }
            set{
                SetValue(TextContentProperty, value);
            }
        }

        public DialogButton()
        {
            InitializeComponent();
        }

        private void DialogButton_Loaded(object sender, RoutedEventArgs e)
        {
            Debug.WriteLine("# Button loaded");
            Button.Text = TextContent;
        }


        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Hand;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Hand;
        }
    }
}
