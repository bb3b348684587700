/*
 * Shows news content and opens the address of any clicked hyperlink through the shell.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using MahApps.Metro.Controls;

namespace YAWD.Windows
{
    public partial class NewsViewer
    {
        public NewsViewer()
        {
            InitializeComponent();            // Fonction d'initialisation
        }

        private void HylLink_OnClick(object sender, RoutedEventArgs e)
        {
            // OriginalSource is the element that raised the click. Only Hyperlink sources are
            // opened; any other source is ignored.
            var link = e.OriginalSource as Hyperlink;
            if (link != null) Process.Start(link.NavigateUri.ToString());
        }
    }
}
