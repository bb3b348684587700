namespace YAWD.Utils
{
    /// <summary>
    /// How the desktop shows the wallpaper; the Layout setting stores the name.
    /// </summary>
    public enum WallPaperLayout
    {
        Center,
        Tile,
        Stretch,
        Fit,
        Fill
    }
}
