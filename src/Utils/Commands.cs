/*
 * Declares shared routed commands: three owned by UcProvider, matching its set-wallpaper, exclude
 * and delete handlers, and one owned by MainWindow.
 */
using System.Windows.Input;
using YAWD.UserControls;

namespace YAWD.Utils
{
    class Commands
    {
        public static RoutedCommand SetWallPaper = new RoutedCommand("SetWallPaper", typeof(UcProvider));
        public static RoutedCommand Exclude = new RoutedCommand("Exclude", typeof(UcProvider));
        public static RoutedCommand DeleteItem = new RoutedCommand("DeleteItem", typeof(UcProvider));
        public static RoutedCommand OpenApp = new RoutedCommand("OpenApp", typeof(MainWindow));
    }
}
