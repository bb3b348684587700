namespace YAWD.BL.Helpers
{
    /// <summary>
    /// The picture providers; each name is a class in YAWD.BL.Providers and a folder under the
    /// download path.
    /// </summary>
    public enum Providers
    {
        Bing
    }
}
