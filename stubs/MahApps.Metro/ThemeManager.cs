// Stand-in for MahApps.Metro's application themes: the two base themes looked up by name.
// It uses no WPF type, so the tests compile it beside MySettings.cs.
using System.Linq;

namespace MahApps.Metro
{
    public class AppTheme
    {
        public AppTheme(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public static class ThemeManager
    {
        private static readonly AppTheme[] AppThemes = { new AppTheme("BaseLight"), new AppTheme("BaseDark") };

        /// <summary>
        /// Returns the theme of that name, or null when there is none.
        /// </summary>
        public static AppTheme GetAppTheme(string name)
        {
            return AppThemes.FirstOrDefault(theme => theme.Name == name);
        }
    }
}
