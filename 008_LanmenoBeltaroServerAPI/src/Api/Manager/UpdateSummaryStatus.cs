namespace Lanmeno.Beltaro.Server.Api.Manager
{
    // Text status summarising the status of the last update that was performed on a Solution.
    public enum UpdateSummaryStatus
    {
        /// <summary>
        /// NotInitialized is 0 and is the default before any update.
        /// </summary>
        NotInitialized = 0,
        Error,
        Success,
    }
}
