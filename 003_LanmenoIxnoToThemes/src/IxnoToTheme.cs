namespace Lanmeno.IxnoTo.Themes
{
    /// <summary>
    /// Enumeration of IxnoTo themes
    /// </summary>
    public enum IxnoToTheme
    {
        /// <summary>
        /// Dark acts as the fallback for any value that is not Light.
        /// </summary>
        Light = 0,
        Dark = 1
    }
}
