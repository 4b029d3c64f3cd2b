namespace Lanmeno.Beltaro.Server.API.Manager
{
    /// <summary>
    /// One version of a solution: its version folder's number and the comments saved with it.
    /// </summary>
    public class SolutionUpdateHistory
    {
        public string Version { get; set; }

        public VersionComments VersionComments { get; set; }
    }
}
