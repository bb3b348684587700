/*
 * A modal message dialog. The constructor sets the text, can hide the No button and can colour the
 * message red. Each button sets DialogResult, which closes a window opened with ShowDialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace YAWD.Windows
{
    public partial class MessageBoxYesNo
    {
        public MessageBoxYesNo(string message, bool showNo, bool isError)
        {
            InitializeComponent();
            MessageText.Text = message;
            if(!showNo)
            {
                Cancel.Visibility = Visibility.Collapsed;
                // With Cancel collapsed, Ok spans both grid columns so it fills the whole button
                // row.
                Ok.SetValue(Grid.ColumnSpanProperty, 2);
            }
            // Error messages are shown in red; other messages keep their default colour.
            if (isError) MessageText.Foreground = new SolidColorBrush(Colors.Red);
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
