namespace YAWD.Utils
{
    /// <summary>
    /// Time units of the refresh and screensaver options; the settings store their names.
    /// </summary>
    public enum Units
    {
        Seconds,
        Minutes,
        Hours,
        Days
    }
}
